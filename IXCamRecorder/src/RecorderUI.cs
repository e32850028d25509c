/*
 * Serves as the start screen. The constructor builds the controls, calls Database.GetInstance and
 * warns when the system reports no external camera. Record, GPS Settings and Manage files each
 * require a DispatcherState.UID of at least 1; otherwise they show a message and quit the app.
 * Record and GPS Settings wrap their modal window between GPSHelper.Init and GPSHelper.Dispose,
 * and Exit disposes GPSHelper before quitting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using TeltaTo;
using Microsoft.WindowsMobile.Status;

namespace IX_Cam_Recorder
{
	/// <summary>
	/// Summary description for RecorderUI.
	/// </summary>
	public class RecorderUI : System.Windows.Forms.Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem mainMenuItem;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MenuItem recordMenuItem;
		private System.Windows.Forms.MenuItem gpsMenuItem;
		private System.Windows.Forms.MenuItem uploadMenuItem;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecorderUI));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.mainMenuItem = new System.Windows.Forms.MenuItem();
			this.recordMenuItem = new System.Windows.Forms.MenuItem();
			this.gpsMenuItem = new System.Windows.Forms.MenuItem();
			this.uploadMenuItem = new System.Windows.Forms.MenuItem();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.exitMenuItem);
			this.mainMenu1.MenuItems.Add(this.mainMenuItem);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Text = "Exit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// mainMenuItem
			// 
			this.mainMenuItem.MenuItems.Add(this.recordMenuItem);
			this.mainMenuItem.MenuItems.Add(this.gpsMenuItem);
			this.mainMenuItem.MenuItems.Add(this.uploadMenuItem);
			this.mainMenuItem.Text = "Menu";
			this.mainMenuItem.Click += new System.EventHandler(this.mainMenuItem_Click);
			// 
			// recordMenuItem
			// 
			this.recordMenuItem.Text = "Record";
			this.recordMenuItem.Click += new System.EventHandler(this.recordMenuItem_Click);
			// 
			// gpsMenuItem
			// 
			this.gpsMenuItem.Text = "GPS Settings";
			this.gpsMenuItem.Click += new System.EventHandler(this.gpsMenuItem_Click);
			// 
			// uploadMenuItem
			// 
			this.uploadMenuItem.Text = "Manage files";
			this.uploadMenuItem.Click += new System.EventHandler(this.uploadMenuItem_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(176, 180);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			// 
			// RecorderUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.pictureBox1);
			this.Menu = this.mainMenu1;
			this.Name = "RecorderUI";
			this.Text = "Live Media";
			this.ResumeLayout(false);
		}
		#endregion

		public RecorderUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			Database.GetInstance();
			
			// Any non-null value for the camera property counts as a camera. When none is found,
			// the form still opens after the warning.
			bool extCamera = null != SystemState.GetValue(SystemProperty.CameraExternalExists);
			if (!extCamera) {
				MessageBox.Show("Camera not detected", DispatcherState.PRODUCT);
			}
		}

		private void mainMenuItem_Click(object sender, EventArgs e)
		{

		}
		#region Event Handlers

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			GPSHelper.Dispose();
			Application.Exit();
		}

		private void recordMenuItem_Click(object sender, EventArgs e)
		{
			// Application.Exit does not end this handler, so the return keeps it from going on to
			// open the recorder.
			if (DispatcherState.UID < 1) {
				MessageBox.Show("Please create a Live Media Account, using the Live Media Application", "Contoso Live");
				Application.Exit();
				return;
			}
			DispatcherState.useGps = true;

			GPSHelper.Init();

			DispatcherState.liveBroadcast=false;

			BroadcasterView bcv = new BroadcasterView();
			bcv.Owner = this;
			// ShowDialog blocks until the recorder closes, so the GPS helper is disposed only
			// after that. A form shown modally is not disposed on close, so it is disposed here.
			bcv.ShowDialog();
			bcv.Dispose();

			GPSHelper.Dispose();
		}

		private void gpsMenuItem_Click(object sender, System.EventArgs e)
		{
			if (DispatcherState.UID < 1) {
				MessageBox.Show("Please create a Live Media Account, using the Live Media Application", "Contoso Live");
				Application.Exit();
				return;
			}
			DispatcherState.isRecorderApp = true;

			GPSHelper.Init();

			GPSDataView gpsView = new GPSDataView();
			gpsView.Owner = this;
			gpsView.ShowDialog();
			gpsView.Dispose();

			GPSHelper.Dispose();

		}

		private void uploadMenuItem_Click(object sender, System.EventArgs e)
		{
			if (DispatcherState.UID < 1) {
				MessageBox.Show("Please create a Live Media Account, using the Live Media Application", "Contoso Live");
				Application.Exit();
				return;
			}
			// Managing files needs no GPS, so GPSHelper is not set up here.
			UploadScreen u = new UploadScreen();
			u.Owner = this;
			u.ShowDialog();
			u.Dispose();
		}
		#endregion
	}
}
