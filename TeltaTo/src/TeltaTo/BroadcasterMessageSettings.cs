/*
 * A settings form lets the user choose whether text messages are shown, whether voice messages are
 * played, and what auto-response text to use. The constructor builds the controls, fits the text
 * box to the form, then loads the stored values from the Database instance. Save writes the values
 * back and closes the form, while Cancel just closes it.
 */
using System;
using System.Windows.Forms;

namespace TeltaTo
{
	public class BroadcasterMessageSettings : Form
	{
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem cancelMenuItem;
        private MenuItem saveMenuItem;
        private CheckBox allowTextCB;
        private CheckBox allowVoiceCB;
        private Label label1;
        private TextBox autoResponseTB;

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
            this.saveMenuItem = new System.Windows.Forms.MenuItem();
            this.allowTextCB = new System.Windows.Forms.CheckBox();
            this.allowVoiceCB = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.autoResponseTB = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
            this.mainMenu1.MenuItems.Add(this.saveMenuItem);
            // 
            // cancelMenuItem
            // 
            this.cancelMenuItem.Text = "Cancel";
            this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Text = "Save";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // allowTextCB
            // 
            this.allowTextCB.Checked = true;
            this.allowTextCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allowTextCB.Location = new System.Drawing.Point(4, 4);
            this.allowTextCB.Name = "allowTextCB";
            this.allowTextCB.Size = new System.Drawing.Size(152, 22);
            this.allowTextCB.TabIndex = 0;
            this.allowTextCB.Text = "Show text messages";
            // 
            // allowVoiceCB
            // 
            this.allowVoiceCB.Checked = true;
            this.allowVoiceCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allowVoiceCB.Location = new System.Drawing.Point(4, 33);
            this.allowVoiceCB.Name = "allowVoiceCB";
            this.allowVoiceCB.Size = new System.Drawing.Size(152, 22);
            this.allowVoiceCB.TabIndex = 1;
            this.allowVoiceCB.Text = "Play Live Talk messages";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 22);
            this.label1.Text = "Auto response";
            // 
            // autoResponseTB
            // 
            this.autoResponseTB.Location = new System.Drawing.Point(4, 88);
            this.autoResponseTB.MaxLength = 500;
            this.autoResponseTB.Multiline = true;
            this.autoResponseTB.Name = "autoResponseTB";
            this.autoResponseTB.Size = new System.Drawing.Size(152, 78);
            this.autoResponseTB.TabIndex = 3;
            this.autoResponseTB.Text = "Sorry, I am not accepting messages at the moment.";
            // 
            // BroadcasterMessageSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.autoResponseTB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.allowVoiceCB);
            this.Controls.Add(this.allowTextCB);
            this.Menu = this.mainMenu1;
            this.Name = "BroadcasterMessageSettings";
            this.Text = "BroadcasterMessageSettings";
            this.ResumeLayout(false);

        }

        #endregion

		/// <summary>
		/// Comes from Database.GetInstance(). It is read in the constructor and written on Save.
		/// </summary>
		private Database database;

		public BroadcasterMessageSettings()
		{
			// This must run first, since the sizing and loading below use controls it creates.
			InitializeComponent();
			// The text box fills the width with 4 px margins and the height below it with a 5 px
			// gap at the bottom.
			autoResponseTB.Width = this.Width - 8;
			autoResponseTB.Height = this.Height - autoResponseTB.Location.Y - 5;
			// The title bar shows the product name in place of the designer text.
			Text = DispatcherState.PRODUCT;

			database = Database.GetInstance();
			// Stored settings replace the designer defaults.
			allowTextCB.Checked = database.AllowText;
			allowVoiceCB.Checked = database.AllowVoice;
			autoResponseTB.Text = database.AutoResponse;
		}

		/// <summary>
		/// Closing here writes nothing, so the database keeps its earlier values.
		/// </summary>
		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void saveMenuItem_Click(object sender, EventArgs e)
		{
			// Values go into the shared Database before Save. If Save throws, memory keeps the new
			// values but they are not stored.
			database.AllowText = allowTextCB.Checked;
			database.AllowVoice = allowVoiceCB.Checked;
			database.AutoResponse = autoResponseTB.Text;
			try
			{
				database.Save();
			}
			catch
			{
				// Any exception from Save is reported only as this generic message.
				MessageBox.Show("Unable to save settings", DispatcherState.PRODUCT);
			}
			// The form closes whether or not the save succeeded.
			Close();
		}
	}
}
