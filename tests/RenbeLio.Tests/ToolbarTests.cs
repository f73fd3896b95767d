/*
 * Drives ctrToolbar against the web service at Helper.ServiceURL: buttons and menus loaded from
 * it, menu items and search raising Navigate, command items starting programs and keeping records,
 * RSS items filling from a feed, and favorites imported as bookmarks. Navigations must subscribe
 * before any click, and each entry holds the URL, post data and popup info in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace RenbeLio.Tests
{
	public class ToolbarTests
	{
		private static List<object[]> Navigations(ctrToolbar objToolbar)
		{
			List<object[]> objNavigations = new List<object[]>();
			objToolbar.Navigate += (sender, strURL, strPostData, objPopupInfo) => objNavigations.Add(new object[] { strURL, strPostData, objPopupInfo });
			return objNavigations;
		}

		[Fact]
		public void ShownToolbarLoadsButtonsAndMenusFromTheService()
		{
			ctrToolbar objToolbar = Helper.ShownToolbar();
			tpcButton btnSearch = Helper.Button(objToolbar, "Sök");
			tpcButton btnNews = Helper.Button(objToolbar, "Nyheter");
			// The buttons lie left to right as Sök, Nyheter, Verktyg.
			Assert.True(btnSearch.Left < btnNews.Left && btnNews.Left < Helper.Button(objToolbar, "Verktyg").Left);
			Assert.True(btnSearch.HasTextBox);
			Assert.Null(btnSearch.DropDownMenu);
			Assert.Equal("Nyheter och tjänster", btnNews.ToolTip);
			Assert.Equal(5, btnNews.DropDownMenu.MenuItems.Count);
			PopupInfo objPopupInfo = Helper.Item(btnNews, "Vädret").PopupInfo;
			Assert.Equal(new object[] { 400, 300, true, false }, new object[] { objPopupInfo.Width, objPopupInfo.Height, objPopupInfo.Scrollbars, objPopupInfo.Resizable });
			Assert.Equal("Command", Helper.Item(Helper.Button(objToolbar, "Verktyg"), "Starta en terminal").SpecialFunction);
			Assert.Equal("Inte inloggad", objToolbar.LogonInfo.LogonMessage);
		}

		[Fact]
		public void MenuItemsAndSearchNavigateTheHost()
		{
			ctrToolbar objToolbar = Helper.ShownToolbar();
			List<object[]> objNavigations = Navigations(objToolbar);
			tpcButton btnNews = Helper.Button(objToolbar, "Nyheter");
			// The first item carries popup info and no post data; the second carries post data and
			// no popup info.
			Helper.Item(btnNews, "Vädret").PerformClick();
			Helper.Item(btnNews, "Skicka intresseanmälan").PerformClick();
			Assert.Equal(Helper.ServiceRoot + "/vader", objNavigations[0][0]);
			Assert.Equal(400, ((PopupInfo)objNavigations[0][2]).Width);
			Assert.Equal(new object[] { Helper.ServiceRoot + "/anmalan", "namn=Test&ort=Lund", null }, objNavigations[1]);

			tpcButton btnSearch = Helper.Button(objToolbar, "Sök");
			btnSearch.Data = "väder i Lund";
			Helper.Call(btnSearch.Controls[0], "OnKeyDown", new KeyEventArgs(Keys.Enter));
			// The query is percent-encoded as UTF-8, so "ä" becomes %C3%A4 and each space %20.
			Assert.Equal(Helper.ServiceRoot + "/sok?q=v%C3%A4der%20i%20Lund", objNavigations[2][0]);
		}

		[Fact]
		public void CommandItemStartsTheProgramAndKeepsARecord()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			string strScript = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sh");
			// The script touches a file named after itself plus ".ran", so that file shows the
			// program really ran.
			File.WriteAllText(strScript, "#!/bin/sh\ntouch \"$0.ran\"\n");
			System.Diagnostics.Process.Start("chmod", "+x " + strScript).WaitForExit();
			MenuItemEh mnu = new MenuItemEh("1", "Kör", "", "", null, "", "", null, null);
			mnu.Command = strScript;
			objToolbar.mnu_Click(mnu, EventArgs.Empty);
			// WaitFor polls for up to 15 seconds while pumping messages, since the program runs in
			// its own process.
			Helper.WaitFor(() => File.Exists(strScript + ".ran"));
			Assert.Equal(Path.GetFileName(strScript), ((ExecuteInfo)objToolbar.ExecuteInfoList.Cast<ExecuteInfo>().Single()).Command);

			// A program that can't be started is shown as an error, and no record is kept.
			string strError = null;
			// The answer is set up before the click because the error box is modal and holds up
			// mnu_Click until it is answered.
			Helper.Answer(frm => { strError = frm.Text; frm.DialogResult = DialogResult.OK; });
			mnu.Command = strScript + ".saknas";
			objToolbar.mnu_Click(mnu, EventArgs.Empty);
			Assert.Equal("Fel", strError);
			// The failed start added no record, so the list still holds the first one only.
			Assert.Single(objToolbar.ExecuteInfoList);
		}

		/// <summary>
		/// Builds a disabled RSS menu item from an RSS element; the waits below show that filling
		/// it from the feed enables it.
		/// </summary>
		private static MenuItemEh RSSItem(ctrToolbar objToolbar, string strURL, string strDisplayCount)
		{
			XmlElement xmeRSS = new XmlDocument().CreateElement("RSS");
			xmeRSS.SetAttribute("URL", strURL);
			xmeRSS.SetAttribute("DisplayCount", strDisplayCount);
			MenuItemEh mnu = new MenuItemEh("4", "", "", "", null, "", "", xmeRSS, null);
			mnu.Enabled = false;
			mnu.Click += objToolbar.mnu_Click;
			new RSSDocument(xmeRSS, mnu, objToolbar, new tpcButton());
			return mnu;
		}

		[Fact]
		public void RSSItemFillsFromTheFeedOrShowsItsError()
		{
			ctrToolbar objToolbar = Helper.ShownToolbar();
			List<object[]> objNavigations = Navigations(objToolbar);
			MenuItemEh mnuOne = RSSItem(objToolbar, Helper.ServiceRoot + "/rss.xml", "1");
			MenuItemEh mnuThree = RSSItem(objToolbar, Helper.ServiceRoot + "/rss.xml", "3");
			// Points at a loopback port that serves no feed, so loading fails.
			MenuItemEh mnuBroken = RSSItem(objToolbar, "http://127.0.0.1:1/rss.xml", "1");
			// Waits until both good items are enabled and the broken one shows its error as text.
			Helper.WaitFor(() => mnuOne.Enabled && mnuThree.Enabled && mnuBroken.Text != "");

			// A DisplayCount of 1 gives "feed title: item title" in the item itself, while 3 keeps
			// the feed title and adds three subitems.
			Assert.Equal("Exempelnytt: Första nyheten", mnuOne.Text);
			Assert.Equal("Exempelnytt", mnuThree.Text);
			Assert.Equal(new[] { "Första nyheten", "Andra nyheten + bilder", "Tredje nyheten" }, mnuThree.MenuItems.Cast<MenuItem>().Select(mnu => mnu.Text));
			Assert.False(mnuBroken.Enabled);
			mnuOne.PerformClick();
			mnuThree.MenuItems[1].PerformClick();
			// Each click navigates to the link of the item it shows.
			Assert.Equal(new[] { "http://nyheter.example/1", "http://nyheter.example/2" }, objNavigations.Select(objNav => objNav[0]));
		}

		[Fact]
		public void ImportMakesFoldersAndBookmarksOnTheService()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			string strFavorites = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(Path.Combine(strFavorites, "Nyheter"));
			File.WriteAllText(Path.Combine(strFavorites, "Nyheter", "Lokalt.url"), "[InternetShortcut]\r\nURL=http://lokalt.example/\r\n");
			// The second file has a [DEFAULT] section with a BASEURL ahead of its shortcut
			// section; the expected bookmark still uses the URL.
			File.WriteAllText(Path.Combine(strFavorites, "Nyheter", "Sport.url"), "[DEFAULT]\r\nBASEURL=http://bas.example/\r\n[InternetShortcut]\r\nURL=http://sport.example/\r\n");
			objToolbar.FavoritesFolder = strFavorites;
			objToolbar.ImportFavorites(null);

			localhost5.Toolbar objService = new localhost5.Toolbar();
			objService.Url = Helper.ServiceURL;
			XmlDocument xmdTree = new XmlDocument();
			// A separate service client reads the tree with the same installation's ciphered logon
			// bytes.
			xmdTree.LoadXml(objService.GetBookmarkTree(objToolbar.LogonInfo.ByteDataCipher));
			XmlElement xmeFolder = (XmlElement)xmdTree.DocumentElement.SelectSingleNode("*[@Text='Nyheter' and @URL='']");
			// The folder is an element with Text 'Nyheter' and an empty URL; its bookmarks are
			// sorted first because their order is not checked.
			Assert.Equal(new[] { "Lokalt http://lokalt.example/", "Sport http://sport.example/" }, xmeFolder.ChildNodes.Cast<XmlElement>().Select(xme => xme.GetAttribute("Text") + " " + xme.GetAttribute("URL")).OrderBy(s => s));
			Assert.Single(xmdTree.DocumentElement.ChildNodes);
		}
	}
}
