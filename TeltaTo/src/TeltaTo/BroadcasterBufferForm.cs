/*
 * Lets the user edit DispatcherState.imageCacheSize, the number of frames kept in memory. The
 * constructor shows the current value. Save parses the text box, rejects input that is not an
 * integer or is below 20, warns above 200 but still stores the value, and then closes. Cancel
 * closes without storing anything.
 */
using System;
using System.Windows.Forms;

namespace TeltaTo
{
	public class BroadcasterBufferForm : Form
	{
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem cancelMenuItem;
        private MenuItem saveMenuItem;
        private Label label1;
        private TextBox bufferSizeTB;
        private Label label2;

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
            this.label1 = new System.Windows.Forms.Label();
            this.bufferSizeTB = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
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
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 22);
            this.label1.Text = "Buffer size";
            // 
            // bufferSizeTB
            // 
            this.bufferSizeTB.Location = new System.Drawing.Point(102, 13);
            this.bufferSizeTB.Name = "bufferSizeTB";
            this.bufferSizeTB.Size = new System.Drawing.Size(46, 22);
            this.bufferSizeTB.TabIndex = 1;
            this.bufferSizeTB.Text = "50";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(169, 119);
            this.label2.Text = "The Frame buffer size sets how many image frames are cached in memory.\r\nWARNING: " +
                "Making this value too high will result in Out Of Memory errors!!!";
            // 
            // BroadcasterBufferForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.bufferSizeTB);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "BroadcasterBufferForm";
            this.Text = "BroadcasterBufferForm";
            this.ResumeLayout(false);

        }

        #endregion

		private bool cancelled;

		public BroadcasterBufferForm()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			// Sizes the long warning label to the form's width less an 8-pixel margin, so its text
			// wraps inside the window.
			label2.Width = Width - 8;

			bufferSizeTB.Text = "" + DispatcherState.imageCacheSize;
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			cancelled = true;
			Close();
		}

		private void saveMenuItem_Click(object sender, EventArgs e)
		{
			int i = 0;
			try
			{
				// int.Parse throws on empty, non-numeric or out-of-range text; the catch reports
				// it and returns, so the form stays open for another try.
				i = int.Parse(bufferSizeTB.Text);
			}
			catch(Exception)
			{
				MessageBox.Show("Invalid buffer size", DispatcherState.PRODUCT);
				return;
			}
			// Worked cases: 19 is rejected and the form stays open, 20 is saved silently, and 250
			// shows the warning and is then saved.
			if (i < 20)
			{
				MessageBox.Show("Invalid buffer size\r\nMinimum value=20", DispatcherState.PRODUCT);
				return;
			}
			if (i > 200)
			{
				MessageBox.Show("WARNING\r\nBuffer size may cause Out of Memory errors", DispatcherState.PRODUCT);
			}
			DispatcherState.imageCacheSize = i;
			Close();
		}

	}
}
