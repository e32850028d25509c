/*
 * Shows a fixed, read-only help text on the main list and the menus in a scrolling text box that
 * fills the form; the Back menu item closes the form.
 */
using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// Short help on the main list and the menus.
	/// </summary>
	public class HelpView : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem backMenuItem;
		private TextBox helpTB;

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
			this.helpTB = new System.Windows.Forms.TextBox();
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
			// helpTB
			// 
			this.helpTB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpTB.Multiline = true;
			this.helpTB.Name = "helpTB";
			this.helpTB.ReadOnly = true;
			this.helpTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.helpTB.TabIndex = 0;
			this.helpTB.Text = "Select an item of the main list and press Enter.\r\n\r\n" +
				"Public: the public cams; live ones / all.\r\n" +
				"Buddy cams: your buddies' cams; live ones / all.\r\n" +
				"Favorites: the cams you added to your favorites.\r\n" +
				"Broadcast: your broadcast settings; from its menu you start a broadcast with your camera.\r\n" +
				"My Account: the name you registered with.\r\n" +
				"Data usage: the data sent and received.\r\n\r\n" +
				"Menu:\r\n" +
				"Help: this text.\r\n" +
				"Tell a friend: invite a friend via email or via SMS.\r\n" +
				"Check for updates: looks for a newer version.\r\n" +
				"About: the name and version of Live Media.\r\n\r\n" +
				"In a cam viewer's menu:\r\n" +
				"Chat: send a text message to the broadcaster.\r\n" +
				"Live Talk: record and send a voice message.\r\n" +
				"Add to favorites: keep the cam in your Favorites.\r\n" +
				"Shared files: the files the broadcaster shares.\r\n" +
				"Snapshot: saves the current image in the Live-Media folder.\r\n" +
				"Fit screen: stretches the image to the screen.\r\n" +
				"Report abuse: reports the cam to the Live Media admin.";
			// 
			// HelpView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.helpTB);
			this.Menu = this.mainMenu1;
			this.Name = "HelpView";
			this.Text = "HelpView";
			this.ResumeLayout(false);

		}

		#endregion

		public HelpView()
		{
			InitializeComponent();
			// Replaces the designer's title with the product name, as the other screens do after
			// InitializeComponent.
			Text = DispatcherState.PRODUCT;
			// Without a selection set here the text box selects all its text when it gets the focus.
			helpTB.Select(0, 0);
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
