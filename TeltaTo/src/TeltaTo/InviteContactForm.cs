using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// Invites a friend through the service: by email here, by SMS in InviteSMSForm.
	/// </summary>
	public class InviteContactForm : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem cancelMenuItem;
		private MenuItem sendMenuItem;
		private Label label1;
		private TextBox contactTB;

		private bool bySms;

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
			this.label1 = new System.Windows.Forms.Label();
			this.contactTB = new System.Windows.Forms.TextBox();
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
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 22);
			this.label1.Text = "Email address";
			// 
			// contactTB
			// 
			this.contactTB.Location = new System.Drawing.Point(4, 26);
			this.contactTB.Name = "contactTB";
			this.contactTB.Size = new System.Drawing.Size(168, 22);
			this.contactTB.TabIndex = 1;
			// 
			// InviteContactForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.contactTB);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "InviteContactForm";
			this.Text = "InviteContactForm";
			this.ResumeLayout(false);

		}

		#endregion

		public InviteContactForm() : this(false)
		{
		}

		/// <summary>
		/// With bySms the contact is a phone number instead of an email address.
		/// </summary>
		protected InviteContactForm(bool bySms)
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			this.bySms = bySms;
			if (bySms)
			{
				label1.Text = "Phone number";
			}
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void sendMenuItem_Click(object sender, EventArgs e)
		{
			string contact = contactTB.Text;
			if (contact.Length == 0)
			{
				MessageBox.Show("Please enter " + (bySms ? "a phone number" : "an email address"), DispatcherState.PRODUCT);
				return;
			}
			// Mode 25 makes ProgressScreen send the invitation.
			DispatcherState.mode = 25;
			DispatcherState.outData = new object[] { contact, bySms };
			// On cancel or error the dialog stays, so the user can try again.
			if (!ProgressScreen.ShowProgress(this))
			{
				return;
			}
			if (DispatcherState.error != null)
			{
				MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
				return;
			}
			MessageBox.Show("Invitation sent", DispatcherState.PRODUCT);
			Close();
		}
	}
}
