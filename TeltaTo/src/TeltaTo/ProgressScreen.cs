/*
 * Runs one service request on a background thread while a modal form shows a cycling progress bar.
 * A caller sets DispatcherState.mode and DispatcherState.outData and then calls ShowProgress. The
 * constructor copies both and starts the worker, which calls Run, stores a result or an exception
 * and then sets done. A 100 ms timer on the UI thread polls done and closes the form.
 * ShowProgressWithMax then publishes the result and the exception to DispatcherState, unless
 * Cancel was pressed.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	/// <summary>
	/// Runs the service work of DispatcherState.mode on a worker thread behind a progress bar. The
	/// result is left in DispatcherState.inData[0], a failure in DispatcherState.error.
	/// </summary>
	public class ProgressScreen : Form
	{
		/// <summary>
		/// The most characters a one-line label shows.
		/// </summary>
		public const int MAX_CHARS = 20;

		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem cancelMenuItem;
		private Label label1;
		private ProgressBar progressBar1;
		private System.Windows.Forms.Timer timer1;

		private int mode;
		private object[] args;
		private object result;
		private Exception error;
		private bool done;
		private bool cancelled;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.cancelMenuItem = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
			// 
			// cancelMenuItem
			// 
			this.cancelMenuItem.Text = "Cancel";
			this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 22);
			this.label1.Text = "Please wait...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(4, 34);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(168, 22);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 100;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ProgressScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "ProgressScreen";
			this.Text = "ProgressScreen";
			this.ResumeLayout(false);

		}

		#endregion

		public ProgressScreen()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			// The mode and the arguments are copied before the worker starts, so the worker reads
			// this form's copies even if DispatcherState changes later.
			mode = DispatcherState.mode;
			args = DispatcherState.outData;
			Thread worker = new Thread(DoWork);
			// A background thread does not keep the process alive; after Cancel it keeps running
			// and its result is never read.
			worker.IsBackground = true;
			worker.Start();
		}

		public static bool ShowProgress(Form owner)
		{
			return ShowProgressWithMax(owner, 100);
		}

		/// <summary>
		/// False when the user cancelled; the work's late result is then dropped.
		/// </summary>
		public static bool ShowProgressWithMax(Form owner, int max)
		{
			// Cleared first, so a cancelled call leaves no error from an earlier request.
			DispatcherState.error = null;
			ProgressScreen w = new ProgressScreen();
			w.progressBar1.Maximum = max;
			w.Owner = owner;
			w.ShowDialog();
			w.Dispose();
			if (w.cancelled)
			{
				return false;
			}
			DispatcherState.inData = new object[] { w.result };
			DispatcherState.error = w.error;
			return true;
		}

		private void DoWork()
		{
			try
			{
				result = Run(mode, args);
			}
			catch (Exception e)
			{
				error = e;
			}
			done = true;
		}

		private static object Run(int mode, object[] args)
		{
			XCamServiceClient service = DispatcherState.service;
			Database db = Database.GetInstance();
			switch (mode)
			{
				case -1:
					DispatcherState.connectionURL = service.GetGateway();
					db.Save();
					return null;
				case 1:
					DispatcherState.UID = service.Login(DispatcherState.uname, db.Password);
					return null;
				case 2:
					// The list starts with the two counts.
					ArrayList buddies = service.GetAvailableBroadcasters(DispatcherState.UID, false);
					// Drops the live and total counts at indices 0 and 1, leaving only the WebCam
					// items.
					buddies.RemoveRange(0, 2);
					return buddies;
				case 7:
					service.SetMessageSettings(DispatcherState.UID, db.AllowText, db.AllowVoice, db.AutoResponse);
					return null;
				case 15:
					return service.GetSharedFiles((long)args[0], (bool)args[1]);
				case 17:
					long[] uids = new long[db.Favorites.Count];
					for (int i = 0; i < uids.Length; i++)
					{
						uids[i] = ((WebCam)db.Favorites[i]).Uid;
					}
					db.Favorites = service.GetWebCams(DispatcherState.UID, uids);
					db.Save();
					return null;
				case 18:
					return service.GetPublicCams((int)args[0], (string)args[1]);
				case 19:
					service.ReportAbuse(DispatcherState.UID, ((WebCam)args[0]).Uid);
					return null;
				case 23:
					return service.GetNewestVersion(typeof(ProgressScreen).Assembly.GetName().Version.ToString());
				case 24:
					// Register: user name and password.
					return service.Register((string)args[0], (string)args[1]);
				case 25:
					// Invitation: the contact and whether it is a phone number.
					service.Invite(DispatcherState.UID, (string)args[0], (bool)args[1]);
					return null;
				default:
					// Thrown on the worker thread; DoWork catches it and stores it in error like
					// any service failure.
					throw new NotSupportedException("Unknown mode " + mode);
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (done)
			{
				timer1.Enabled = false;
				Close();
				return;
			}
			// The bar steps from 0 up to Maximum and then wraps: with Maximum 100, the value 100
			// becomes (100 + 1) % 101 = 0.
			progressBar1.Value = (progressBar1.Value + 1) % (progressBar1.Maximum + 1);
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			timer1.Enabled = false;
			cancelled = true;
			Close();
		}
	}
}
