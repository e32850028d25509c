/*
 * Shows the GPS device state and the latest position from the shared GPSHelper, once at
 * construction and again on each one-second timer tick. Each refresh reads the device and position
 * afresh and rewrites all four labels, so missing data replaces the old values. Back stops the
 * timer before closing.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Samples.Location;

namespace TeltaTo
{
	/// <summary>
	/// The GPS device's state and the current position and speed, read from GPSHelper every second.
	/// </summary>
	public class GPSDataView : Form
	{
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem backMenuItem;
        private Label stateLabel;
        private Label latitudeLabel;
        private Label longitudeLabel;
        private Label speedLabel;
        private System.Windows.Forms.Timer timer1;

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
            this.backMenuItem = new System.Windows.Forms.MenuItem();
            this.stateLabel = new System.Windows.Forms.Label();
            this.latitudeLabel = new System.Windows.Forms.Label();
            this.longitudeLabel = new System.Windows.Forms.Label();
            this.speedLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.backMenuItem);
            // 
            // backMenuItem
            // 
            this.backMenuItem.Text = "Back";
            this.backMenuItem.Click += new System.EventHandler(this.backMenuItem_Click);
            // 
            // stateLabel
            // 
            this.stateLabel.Location = new System.Drawing.Point(4, 4);
            this.stateLabel.Name = "stateLabel";
            this.stateLabel.Size = new System.Drawing.Size(168, 66);
            // 
            // latitudeLabel
            // 
            this.latitudeLabel.Location = new System.Drawing.Point(4, 78);
            this.latitudeLabel.Name = "latitudeLabel";
            this.latitudeLabel.Size = new System.Drawing.Size(168, 22);
            // 
            // longitudeLabel
            // 
            this.longitudeLabel.Location = new System.Drawing.Point(4, 104);
            this.longitudeLabel.Name = "longitudeLabel";
            this.longitudeLabel.Size = new System.Drawing.Size(168, 22);
            // 
            // speedLabel
            // 
            this.speedLabel.Location = new System.Drawing.Point(4, 130);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(168, 22);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // GPSDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.longitudeLabel);
            this.Controls.Add(this.latitudeLabel);
            this.Controls.Add(this.stateLabel);
            this.Menu = this.mainMenu1;
            this.Name = "GPSDataView";
            this.Text = "GPS";
            this.ResumeLayout(false);

        }

        #endregion

		public GPSDataView()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			ShowGpsData();
		}

		private void ShowGpsData()
		{
			GpsDeviceState device = GPSHelper.GetInstance().Device;
			// Either value may be null, and each is handled on its own, so a device with no fix
			// still shows its state beside the waiting text.
			GpsPosition position = GPSHelper.GetInstance().Position;
			if (device == null)
			{
				stateLabel.Text = "No GPS device";
			}
			else
			{
				stateLabel.Text = "GPS: " + device.DeviceState + "\r\n" + device.FriendlyName;
			}
			if (position == null)
			{
				latitudeLabel.Text = "Waiting for a fix";
				longitudeLabel.Text = "";
				speedLabel.Text = "";
			}
			else
			{
				// Coordinates get four decimals, so 51.50735 shows as 51.5074.
				latitudeLabel.Text = "Latitude: " + position.Latitude.ToString("0.0000");
				longitudeLabel.Text = "Longitude: " + position.Longitude.ToString("0.0000");
				speedLabel.Text = "Speed: " + position.Speed.ToString("0.00") + " knots";
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			ShowGpsData();
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			// Stopping the timer first keeps a tick from refreshing labels while the form closes.
			timer1.Enabled = false;
			Close();
		}
	}
}
