/*
 * Checks that CipherMethods round-trips text given as a string or as UTF-16 bytes, reads the older
 * marked form and passes unmarked text through. Also checks that ExecuteInfo survives a trip
 * through its XML form.
 */
using System;
using System.Text;
using System.Xml;
using TalvaLia;
using Xunit;

namespace RenbeLio.Tests
{
	public class CipherTests
	{
		/// <summary>
		/// The sample holds letters outside ASCII, so the round trip covers them too.
		/// </summary>
		private const string mcstrText = "<LogonInfo UserName=\"Åsa Öberg\" />";

		[Fact]
		public void CipheredStringsAndBytesDecipher()
		{
			string strCipher = CipherMethods.Cipher(mcstrText);
			Assert.StartsWith("MMXthza324", strCipher);
			Assert.DoesNotContain("Åsa", strCipher);
			Assert.Equal(mcstrText, CipherMethods.Decipher(strCipher));
			Assert.Equal(mcstrText, CipherMethods.Decipher(new UnicodeEncoding().GetBytes(strCipher)));
		}

		[Fact]
		public void OlderFormDeciphersAndPlainTextPassesThrough()
		{
			// The older form is its own inverse, so deciphering it twice gives the text back.
			string strOld = "MMXthza323" + CipherMethods.Decipher("MMXthza323" + mcstrText);
			// Substring(10) skips the ten-character marker, showing the older form does change the
			// text.
			Assert.NotEqual(mcstrText, strOld.Substring(10));
			Assert.Equal(mcstrText, CipherMethods.Decipher(strOld));
			Assert.Equal(mcstrText, CipherMethods.Decipher(mcstrText));
			Assert.Equal("MMXthza324", CipherMethods.Decipher("MMXthza324"));
		}

		[Fact]
		public void ExecuteInfoGoesToXmlAndBackAndComparesByFileName()
		{
			ExecuteInfo objInfo = new ExecuteInfo("/usr/bin/Program");
			ExecuteInfo objRead = new ExecuteInfo(objInfo.XmlData);
			Assert.Equal("Program", objRead.Command);
			Assert.Equal(objInfo.StartDate.ToString("s"), objRead.StartDate.ToString("s"));
			// Compare matches on the last path segment whatever the separator, case-sensitively,
			// so the lower-case name fails.
			Assert.True(objRead.Compare(@"C:\Program Files\Program"));
			Assert.False(objRead.Compare("/usr/bin/program"));
			Assert.Throws<NullReferenceException>(() => new ExecuteInfo(new XmlDocument().CreateElement("ExecuteInfo")));
		}
	}
}
