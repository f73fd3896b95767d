using System;
using System.Diagnostics;
using System.Text;

namespace TalvaLia
{
	public class CipherMethods
	{
		public CipherMethods()
		{
		}

		public static string Cipher(string strData)
		{
			CipherMethods cm = new CipherMethods();
			return cm.CipherEx(strData);
		}

		string CipherEx(string strData)
		{
			string strValue;
			// Trick to find out if we have allready ciphered the data
			strValue = "MMXthza324" + StdXORCipher2(strData, mSCstrPassword);
			// The round trip through Decipher must give back the input, or this throws. This
			// catches characters the scheme cannot encode.
			if (Decipher(strValue) != strData)
				throw new Exception("Confirm cipher failed!");

			return strValue;
		}

		public static string Decipher(byte[] btaData)
		{
			CipherMethods cm = new CipherMethods();
			return cm.DecipherEx(btaData);
		}

		public static string Decipher(string strData)
		{
			CipherMethods cm = new CipherMethods();
			return cm.DecipherEx(strData);
		}

		string DecipherEx(byte[] btaData)
		{
			UnicodeEncoding ue = new UnicodeEncoding();
			// The bytes are read as UTF-16 little-endian text.
			return Decipher(ue.GetString(btaData));
		}

		string DecipherEx(string strData)
		{
			// The ten-character prefix picks the scheme. Short input, or input with an unknown
			// prefix, is returned unchanged, so plain text passes through.
			if (strData.Length <= 10)
				return strData;
			else if (strData.Substring(0,10) == "MMXthza323")
				return StdXORCipher(strData.Substring(10), mSCstrPassword);
			else if (strData.Substring(0,10) == "MMXthza324")
				return StdXORDecipher2(strData.Substring(10), mSCstrPassword);
			else
				return strData;
		}


		private string StdXORCipher2(string strMessage, string strPassword)
		{
			// Make a char buffer for the encrypted value
			char[] achBuffer = new char[strMessage.Length *2];

			// Start with the first char of the Password
			int iPasswordIndex = 0;
			int iBufferIndex = 0;

			// Toggle the value of these char
			char[] achMessage = strMessage.ToCharArray();
			char[] achPassword = strPassword.ToCharArray();

			for (int i=0; i < achMessage.Length; i++)
			{
				// The sum wraps once by 255. For example, 200 + 100 = 300 becomes 45 and is
				// written "2d". Only a sum above 510 gets past the wrap.
				int iValue = achMessage[i] + achPassword[iPasswordIndex];
				if (iValue > 255)
					iValue -= 255;

				if (iValue > 255)
				{
					string strError = "Illegal character! ('" + achMessage[i].ToString() + "' " + ((int) achMessage[i]).ToString() + ", '" + strMessage.Substring(Math.Max(i -20, 0), Math.Min(40, strMessage.Length - Math.Max(i -20, 0))) + "')";
					Debug.WriteLine(strError);
					throw new Exception(strError);
				}
				// Split the Value of the character in two chars 
				// - this is neec cause the cipher change the char to other chars
				// both strMessage (to be ciphered) and that char in strPassword
				char[] achTemp = iValue.ToString("x").ToCharArray();
				if (achTemp.Length == 1)
				{
					// Insert '0' in front
					achBuffer[iBufferIndex] = '0';
					achBuffer[iBufferIndex + 1] = achTemp[0];
				}
				else if (achTemp.Length == 2)
				{
					// Insert the nr. in two chars
					achBuffer[iBufferIndex] = achTemp[0];
					achBuffer[iBufferIndex + 1] = achTemp[1];
				}
				else
					throw new Exception("Value converted to other then 1 and 2 char value!");

				// Next char out
				iBufferIndex += 2;

				// Toggle to next char in the Password
				iPasswordIndex++;
                
				// If we are at the last char in the Password String - start over
				if (iPasswordIndex >= strPassword.Length -1) 
					iPasswordIndex = 0;
			}
			
			return new string(achBuffer);
		}

		private string StdXORDecipher2(string strMessage, string strPassword)
		{
			// Make a char buffer for the encrypted value
			char[] achBuffer = new char[strMessage.Length /2];

			// Start with the first char of the Password
			int iPasswordIndex = 0;
			int iBufferIndex = 0;

			// Toggle the value of these char
			char[] achPassword = strPassword.ToCharArray();

			for (int i=0; i < strMessage.Length; i+=2) // Each char is represented by two chars
			{
				string strTemp = strMessage.Substring(i,2);
				int iValue = Convert.ToInt32(strTemp, 16);
				
				iValue -= achPassword[iPasswordIndex]; 
				// This undoes the wrap in StdXORCipher2. A result of zero or less gets 255 added
				// back.
				if (iValue <= 0)
					iValue += 255;

				if (iValue <= 0) // We should have a valid character now ...
				{
					string strError = "Illegal character! (" + iValue.ToString() + ", '" + strMessage.Substring(i -20, 40) + "')";
					Debug.WriteLine(strError);
					throw new Exception(strError);
				}

				achBuffer[iBufferIndex] = (char) iValue;

				// Next char out
				iBufferIndex++;

				// Toggle to next char in the Password
				iPasswordIndex++;
                
				// If we are at the last char in the Password String - start over
				if (iPasswordIndex >= strPassword.Length -1) 
					iPasswordIndex = 0;
			}
			
			return new string(achBuffer);
		}


		private string StdXORCipher(string strMessage, string strPassword)
		{
			int iPasswordIndex = 0;

			string strTemp="";
			
			foreach (char chData in strMessage)
			{
				// The password is walked backwards from its last character. XOR is its own
				// inverse, so this same method also reverses the "MMXthza323" data.
				iPasswordIndex--;
				
				if (iPasswordIndex < 0)
					iPasswordIndex = strPassword.Length -1;

				strTemp += (char) (chData ^ strPassword[iPasswordIndex]);
			}
			
			return strTemp;
		}

		static string mSCstrPassword = "REPLACE_WITH_CIPHER_KEY";
	}
}
