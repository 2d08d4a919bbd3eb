using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Security.Permissions;
using System.Threading;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

using SyriRel.DataStore;
using SyriRel.RegistryUtility;

namespace SyriRelUpdater
{
	public partial class UpdateForm : Form
	{
		private string[] urls;
		private IList<string> stopped;
		private int active;

		public UpdateForm(string[] urls)
		{
			this.urls = urls;
			InitializeComponent();
		}

		private void UpdateForm_Load(object sender, EventArgs e)
		{
			if (!Directory.Exists(Store.Path + @"\temp"))
			{ Directory.CreateDirectory(Store.Path + @"\temp"); }
			
			Thread.Sleep(500);
			
			WebClient wc = new WebClient();
			wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
			wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
			wc.DownloadFileAsync(new Uri(urls[active]), Store.Path + @"\temp\update" + active + ".zip");
		}

		private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			progressBar1.Value = e.ProgressPercentage;
		}

		private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			try
			{
				// A failed or cancelled download is reported below before anything is stopped.
				if (e.Error != null) { throw e.Error; }

				string[] apps = new string[] { "SyriRel", "RSAgent", "RSStarter", "RSListener" };

				if (active == 0)
				{
					stopped = new List<string>();
					for (int j = 0; j < apps.Length; j++)
					{
						if (Helper.IsRunning(apps[j])) { Helper.KillProcess(apps[j]); stopped.Add(apps[j]); }
					}
				}

				Thread.Sleep(500);
				if (Directory.Exists(Store.Path + @"\temp\update-files"))
				{ Directory.Delete(Store.Path + @"\temp\update-files", true); }

				if (!Directory.Exists(Store.Path + @"\temp"))
				{ Directory.CreateDirectory(Store.Path + @"\temp"); }

				FastZip fz = new FastZip();
				fz.ExtractZip(Store.Path + @"\temp\update" + active + ".zip", Store.Path + @"\temp\update-files\", "");

				foreach (string s in Directory.GetFiles(Store.Path + @"\temp\update-files"))
				{
					if (!s.EndsWith("SyriRelUpdater.exe"))
					{
						// Path.GetFileName: under Mono the names GetFiles gives keep the caller's prefix, "\" included.
						string d = Store.Path + @"\" + Path.GetFileName(s);
						if (File.Exists(d)) { File.Delete(d); }
						File.Copy(s, d);
					}
					else
					{
						if (!Directory.Exists(Store.Path + @"\updater"))
						{ Directory.CreateDirectory(Store.Path + @"\updater"); }
						string d = Store.Path + @"\updater\SyriRelUpdater.exe";
						if (File.Exists(d)) { File.Delete(d); }
						File.Copy(s, d);
					}
				}

				active++;
				if (active == urls.Length)
				{
					if (stopped != null)
					{
						foreach (string str in stopped)
						{
							if (str != "SyriRel")
							{ Helper.StartProcess(Store.Path + @"\" + str + ".exe", ""); }
							else { Helper.StartProcess(Store.Path + @"\" + str + ".exe", "-updated"); }
						}
					}

					Helper.StartProcess(Store.Path + @"\SyriRelUpdaterHelper.exe", "");

					this.Close();
				}
				else
				{
					if (Directory.Exists(Store.Path + @"\temp"))
					{ Directory.Delete(Store.Path + @"\temp", true); }
					Directory.CreateDirectory(Store.Path + @"\temp");

					WebClient wc = new WebClient();
					wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
					wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
					wc.DownloadFileAsync(new Uri(urls[active]), Store.Path + @"\temp\update" + active + ".zip");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Autoupdate error #00121: file unreachable." + Environment.NewLine + "Please contact support." + ex.Message);
				// The programs the update stopped are started again, as after a whole update.
				if (stopped != null)
				{
					foreach (string str in stopped)
					{ Helper.StartProcess(Store.Path + @"\" + str + ".exe", str != "SyriRel" ? "" : "-updated"); }
				}
			}
		}
	}
}
