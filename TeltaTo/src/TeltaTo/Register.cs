using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// Creates an account on the service from a user name and a password. Ok is true once the
	/// account is stored.
	/// </summary>
	public class Register : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem cancelMenuItem;
		private MenuItem registerMenuItem;
		private Label label1;
		private TextBox nameTB;
		private Label label2;
		private TextBox passwordTB;

		public bool Ok;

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
			this.registerMenuItem = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.nameTB = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.passwordTB = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
			this.mainMenu1.MenuItems.Add(this.registerMenuItem);
			// 
			// cancelMenuItem
			// 
			this.cancelMenuItem.Text = "Cancel";
			this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
			// 
			// registerMenuItem
			// 
			this.registerMenuItem.Text = "Register";
			this.registerMenuItem.Click += new System.EventHandler(this.registerMenuItem_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 22);
			this.label1.Text = "User name";
			// 
			// nameTB
			// 
			this.nameTB.Location = new System.Drawing.Point(4, 26);
			this.nameTB.Name = "nameTB";
			this.nameTB.Size = new System.Drawing.Size(168, 22);
			this.nameTB.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 22);
			this.label2.Text = "Password";
			// 
			// passwordTB
			// 
			this.passwordTB.Location = new System.Drawing.Point(4, 78);
			this.passwordTB.Name = "passwordTB";
			this.passwordTB.PasswordChar = '*';
			this.passwordTB.Size = new System.Drawing.Size(168, 22);
			this.passwordTB.TabIndex = 3;
			// 
			// Register
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.passwordTB);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.nameTB);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "Register";
			this.Text = "Register";
			this.ResumeLayout(false);

		}

		#endregion

		public Register()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void registerMenuItem_Click(object sender, EventArgs e)
		{
			string name = nameTB.Text;
			string password = passwordTB.Text;
			if (name.Length == 0 || password.Length == 0)
			{
				MessageBox.Show("Please enter a user name and a password", DispatcherState.PRODUCT);
				return;
			}
			// Mode 24 makes ProgressScreen register; the new account's uid comes back in inData[0].
			DispatcherState.mode = 24;
			DispatcherState.outData = new object[] { name, password };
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
			DispatcherState.UID = (long)DispatcherState.inData[0];
			DispatcherState.uname = name;
			Database db = Database.GetInstance();
			db.Password = password;
			db.Save();
			Ok = true;
			Close();
		}
	}
}
