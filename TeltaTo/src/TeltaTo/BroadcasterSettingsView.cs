/*
 * Shows the broadcaster's message settings from Database and the frame buffer size from
 * DispatcherState, and opens the broadcast, message settings and frame buffer dialogs modally from
 * its menu. After each dialog closes it is disposed and the label is rebuilt, so the view shows
 * the current values. Only the message settings handler can set Dirty, by comparing three Database
 * values before and after its dialog.
 */
using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// The broadcaster's settings, with the broadcast start and the settings dialogs in its menu.
	/// Dirty tells MainUI that the message settings changed and must be saved and sent.
	/// </summary>
	public class BroadcasterSettingsView : Form
	{
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem backMenuItem;
        private MenuItem menuItem1;
        private MenuItem startMenuItem;
        private MenuItem messageMenuItem;
        private MenuItem bufferMenuItem;
        private Label label1;

		/// <summary>
		/// Set only to true here and never cleared by this form.
		/// </summary>
		public bool Dirty;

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
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.startMenuItem = new System.Windows.Forms.MenuItem();
            this.messageMenuItem = new System.Windows.Forms.MenuItem();
            this.bufferMenuItem = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.backMenuItem);
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // backMenuItem
            // 
            this.backMenuItem.Text = "Back";
            this.backMenuItem.Click += new System.EventHandler(this.backMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.startMenuItem);
            this.menuItem1.MenuItems.Add(this.messageMenuItem);
            this.menuItem1.MenuItems.Add(this.bufferMenuItem);
            this.menuItem1.Text = "Menu";
            // 
            // startMenuItem
            // 
            this.startMenuItem.Text = "Start broadcast";
            this.startMenuItem.Click += new System.EventHandler(this.startMenuItem_Click);
            // 
            // messageMenuItem
            // 
            this.messageMenuItem.Text = "Message settings";
            this.messageMenuItem.Click += new System.EventHandler(this.messageMenuItem_Click);
            // 
            // bufferMenuItem
            // 
            this.bufferMenuItem.Text = "Frame buffer";
            this.bufferMenuItem.Click += new System.EventHandler(this.bufferMenuItem_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 172);
            // 
            // BroadcasterSettingsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "BroadcasterSettingsView";
            this.Text = "BroadcasterSettingsView";
            this.ResumeLayout(false);

        }

        #endregion

		public BroadcasterSettingsView()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			ShowSettings();
		}

		private void ShowSettings()
		{
			Database database = Database.GetInstance();
			// Rebuilt in full on each call from Database and the shared buffer size as they are at
			// that moment.
			label1.Text = "Text messages: " + (database.AllowText ? "On" : "Off")
				+ "\r\nLive Talk: " + (database.AllowVoice ? "On" : "Off")
				+ "\r\nFrame buffer: " + DispatcherState.imageCacheSize
				+ "\r\nAuto response: " + database.AutoResponse;
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void startMenuItem_Click(object sender, EventArgs e)
		{
			// Must be set before the view is created, since BroadcasterView copies the flag into
			// its own field when it is constructed.
			DispatcherState.liveBroadcast = true;
			BroadcasterView w = new BroadcasterView();
			w.Owner = this;
			// ShowDialog blocks until the broadcast view closes, and that view's OnClosing waits
			// for its capture and sender threads to end.
			w.ShowDialog();
			w.Dispose();
			ShowSettings();
		}

		private void messageMenuItem_Click(object sender, EventArgs e)
		{
			Database database = Database.GetInstance();
			// Snapshot of the values to compare with once the dialog has closed.
			bool allowText = database.AllowText;
			bool allowVoice = database.AllowVoice;
			string autoResponse = database.AutoResponse;

			BroadcasterMessageSettings w = new BroadcasterMessageSettings();
			w.Owner = this;
			w.ShowDialog();
			w.Dispose();

			// Cancel leaves the values as they were, so only a changing save makes the view dirty.
			if (allowText != database.AllowText || allowVoice != database.AllowVoice || autoResponse != database.AutoResponse)
			{
				Dirty = true;
			}
			ShowSettings();
		}

		private void bufferMenuItem_Click(object sender, EventArgs e)
		{
			BroadcasterBufferForm w = new BroadcasterBufferForm();
			w.Owner = this;
			w.ShowDialog();
			w.Dispose();
			ShowSettings();
		}
	}
}
