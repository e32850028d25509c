/*
 * Fills a two-column details list with the name and size of each SharedFile passed in.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	/// <summary>
	/// Lists the files a user shares, with their sizes.
	/// </summary>
	public class FileView : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem backMenuItem;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;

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
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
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
			// listView1
			// 
			this.listView1.Columns.Add(this.columnHeader1);
			this.listView1.Columns.Add(this.columnHeader2);
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(176, 180);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "File";
			this.columnHeader1.Width = 84;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 84;
			// 
			// FileView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.listView1);
			this.Menu = this.mainMenu1;
			this.Name = "FileView";
			this.Text = "FileView";
			this.ResumeLayout(false);

		}

		#endregion

		public FileView(ArrayList items, bool own)
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			// Each column gets half the form width less 8 pixels; a width of 176 gives (176 - 8) /
			// 2 = 84.
			listView1.Columns[0].Width = (Width - 8) / 2;
			listView1.Columns[1].Width = (Width - 8) / 2;
			// Every item must be a SharedFile, or the foreach cast throws.
			foreach (SharedFile file in items)
			{
				ListViewItem item = new ListViewItem(file.Name);
				// Sizes under 1024 show in bytes, then in KB with one decimal, then in MB with
				// two; 1536 gives 1.5 KB.
				item.SubItems.Add(DispatcherState.GetDataSizeString(file.Size));
				listView1.Items.Add(item);
			}
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
