/*
 * Tests LogonInfo2: the installation id and ciphered credentials kept in its cache file, logon
 * state loaded from the service and changed by cookies, and reading of LogonReturn elements.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace RenbeLio.Tests
{
	public class LogonTests
	{
		[Fact]
		public void InstallationIdAndCipheredUserAreKeptInTheCacheFile()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			// The directory does not exist beforehand, so reading the file afterwards shows
			// LogonInfo2 created it.
			string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "LogonInfo.xml");
			LogonInfo2 objLogon = new LogonInfo2(objToolbar, "1.0", strFile);
			objLogon.UserName = "kalle";
			objLogon.Password = "hemligt";
			string strDitsni = objLogon.Ditsni;
			// Guid.Parse throws, failing the test, unless the installation id is a GUID.
			Guid.Parse(strDitsni);
			Assert.DoesNotContain("hemligt", File.ReadAllText(strFile));

			LogonInfo2 objRead = new LogonInfo2(objToolbar, "1.0", strFile);
			Assert.Equal(new[] { strDitsni, "kalle", "hemligt" }, new[] { objRead.Ditsni, objRead.UserName, objRead.Password });
		}

		[Fact]
		public void CookieChangeReloadsWhenTheLogonStateChanges()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			LogonInfo2 objLogon = objToolbar.LogonInfo;
			// Loads state from the service at Helper.ServiceURL; a fresh installation is not
			// logged in.
			objToolbar.LoadFromWs();
			Assert.Equal("Inte inloggad", objLogon.LogonMessage);

			// A new cookie changes the logon state, and the cookie and its type are kept in
			// XmlString.
			objLogon.SetLogonCookie("abc", ELogonCookieType.ASPX);
			Assert.Equal("Inloggad", objLogon.LogonMessage);
			Assert.Contains("LogonCookie=\"abc\" LogonCookieType=\"ASPX\"", objLogon.XmlString);

			// An online member's new cookie is saved without a reload.
			objLogon.UserName = "kalle";
			objLogon.SetLogonCookie("def", ELogonCookieType.ASPX);
			Assert.Equal("Inloggad", objLogon.LogonMessage);
			objLogon.SetLogonCookie("", ELogonCookieType.ASPX);
			Assert.Equal("Inte inloggad", objLogon.LogonMessage);
		}

		[Fact]
		public void OnlyOneLogonReturnIsTaken()
		{
			XmlDocument xmdDoc = new XmlDocument();
			xmdDoc.LoadXml("<Toolbar><LogonReturn LogonMessage='a' OnlineAccount='1' OnlineMember='0' /><LogonReturn LogonMessage='b' OnlineAccount='1' OnlineMember='0' /></Toolbar>");
			LogonInfo2 objLogon = Helper.NewToolbar().LogonInfo;
			// Two LogonReturn elements throw exactly Exception; an empty list leaves LogonMessage
			// as an empty string.
			Assert.Throws<Exception>(() => objLogon.UpdateLogonReturn(xmdDoc.GetElementsByTagName("LogonReturn")));
			objLogon.UpdateLogonReturn(xmdDoc.GetElementsByTagName("Saknas"));
			Assert.Equal("", objLogon.LogonMessage);
		}
	}
}
