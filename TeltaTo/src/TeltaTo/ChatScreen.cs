using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// Shows the chat history of a session and takes one line to send. Message is null when
	/// nothing is to be sent.
	/// </summary>
	public class ChatScreen : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem cancelMenuItem;
		private MenuItem sendMenuItem;
		private TextBox historyTB;
		private TextBox messageTB;

		public string Message;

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
			this.sendMenuItem = new System.Windows.Forms.MenuItem();
			this.historyTB = new System.Windows.Forms.TextBox();
			this.messageTB = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
			this.mainMenu1.MenuItems.Add(this.sendMenuItem);
			// 
			// cancelMenuItem
			// 
			this.cancelMenuItem.Text = "Cancel";
			this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
			// 
			// sendMenuItem
			// 
			this.sendMenuItem.Text = "Send";
			this.sendMenuItem.Click += new System.EventHandler(this.sendMenuItem_Click);
			// 
			// historyTB
			// 
			this.historyTB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.historyTB.Location = new System.Drawing.Point(0, 0);
			this.historyTB.Multiline = true;
			this.historyTB.Name = "historyTB";
			this.historyTB.ReadOnly = true;
			this.historyTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.historyTB.Size = new System.Drawing.Size(176, 158);
			this.historyTB.TabIndex = 1;
			// 
			// messageTB
			// 
			this.messageTB.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.messageTB.Location = new System.Drawing.Point(0, 158);
			this.messageTB.Name = "messageTB";
			this.messageTB.Size = new System.Drawing.Size(176, 22);
			this.messageTB.TabIndex = 0;
			// 
			// ChatScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.historyTB);
			this.Controls.Add(this.messageTB);
			this.Menu = this.mainMenu1;
			this.Name = "ChatScreen";
			this.Text = "ChatScreen";
			this.ResumeLayout(false);

		}

		#endregion

		public ChatScreen(string[] history, long broadcasterID)
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			// The history comes newest first and is shown in that order.
			historyTB.Text = String.Join("\r\n", history);
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void sendMenuItem_Click(object sender, EventArgs e)
		{
			// An empty line sends nothing.
			if (messageTB.Text.Length > 0)
			{
				Message = messageTB.Text;
			}
			Close();
		}
	}
}
