using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeLio.Tests
{
	static class Helper
	{
		public static string ServiceURL
		{
			get { return Environment.GetEnvironmentVariable("TOOLBAR_SERVICE_URL") ?? "http://127.0.0.1:5080/Toolbar.asmx"; }
		}

		public static string ServiceRoot
		{
			get { return ServiceURL.Substring(0, ServiceURL.LastIndexOf('/')); }
		}

		/// <summary>
		/// A toolbar as the host makes it, with a cache file, and so an installation, of its own.
		/// </summary>
		public static ctrToolbar NewToolbar()
		{
			ctrToolbar objToolbar = new ctrToolbar();
			objToolbar.URLToolbarData = ServiceURL;
			string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			ctrToolbar.Write(strFile, "<LogonInfo Ditsni=\"" + Guid.NewGuid() + "\" LogonCookie=\"\" />");
			objToolbar.LogonInfo.LoadFile(strFile);
			return objToolbar;
		}

		/// <summary>
		/// The toolbar shown in a host window, which loads it from the service.
		/// </summary>
		public static ctrToolbar ShownToolbar()
		{
			ctrToolbar objToolbar = NewToolbar();
			Form frmHost = new Form();
			objToolbar.Dock = DockStyle.Top;
			frmHost.Controls.Add(objToolbar);
			frmHost.Show();
			Application.DoEvents();
			return objToolbar;
		}

		public static tpcButton Button(ctrToolbar objToolbar, string strCaption)
		{
			return objToolbar.Controls.OfType<tpcButton>().Single(btn => btn.Caption == strCaption);
		}

		public static MenuItemEh Item(tpcButton btn, string strText)
		{
			return btn.DropDownMenu.MenuItems.OfType<MenuItemEh>().Single(mnu => mnu.Text == strText);
		}

		public static object Call(object obj, string strMethod, params object[] aobjArgs)
		{
			return obj.GetType().GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, aobjArgs);
		}

		public static T Field<T>(object obj, string strField)
		{
			return (T)obj.GetType().GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		/// <summary>
		/// Hands the modal windows (dialogs and message boxes) that open on this thread, one by
		/// one, to the answers in turn. An answer runs after the timer's tick, so that a window it
		/// opens gets its answer too.
		/// </summary>
		public static void Answer(params Action<Form>[] aactAnswers)
		{
			Queue<Action<Form>> objAnswers = new Queue<Action<Form>>(aactAnswers);
			Form frmAnswered = null;
			Timer tmr = new Timer();
			tmr.Interval = 100;
			tmr.Tick += delegate
			{
				Form frm = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (objAnswers.Count == 0)
					tmr.Dispose();
				else if (frm != null && frm != frmAnswered)
				{
					frmAnswered = frm;
					frm.BeginInvoke(objAnswers.Dequeue(), frm);
				}
			};
			tmr.Start();
		}

		/// <summary>
		/// tpcButton shows its menu modally; this closes it again shortly after it pops up.
		/// </summary>
		public static void CloseMenuOnPopup(ContextMenu mnu)
		{
			mnu.Popup += delegate
			{
				new System.Threading.Thread(() =>
				{
					System.Threading.Thread.Sleep(300);
					Call(typeof(Menu).GetField("tracker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mnu), "Deactivate");
				}).Start();
			};
		}

		public static void WaitFor(Func<bool> fnDone)
		{
			DateTime datEnd = DateTime.Now.AddSeconds(15);
			while (!fnDone() && DateTime.Now < datEnd)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
			Xunit.Assert.True(fnDone());
		}
	}
}
