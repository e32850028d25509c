/*
 * Shows a list of WebCam objects as two-column rows, name and Live or Offline, and opens the
 * selected cam in a modal XCamViewer on Enter, the Open item or a stylus event. The ArrayList
 * passed in is kept as it is, and a row index is used directly as an index into it, so the rows
 * and the list must stay in the same order. In favourites mode Remove takes the cam out of the
 * Database, the list and the rows by one index. isPublic is only handed on to the viewer.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Fenbelor.mobile;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	/// <summary>
	/// Lists public, buddy or favourite cams; the selected cam opens in a viewer.
	/// </summary>
	public class IXCamList : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem backMenuItem;
		private MenuItem menuItem1;
		private MenuItem openMenuItem;
		private MenuItem removeMenuItem;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;

		/// <summary>
		/// The caller's own ArrayList, so a Remove here also shortens the caller's list.
		/// </summary>
		private ArrayList cams;
		private bool isPublic;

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
			this.openMenuItem = new System.Windows.Forms.MenuItem();
			this.removeMenuItem = new System.Windows.Forms.MenuItem();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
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
			this.menuItem1.MenuItems.Add(this.openMenuItem);
			this.menuItem1.MenuItems.Add(this.removeMenuItem);
			this.menuItem1.Text = "Menu";
			// 
			// openMenuItem
			// 
			this.openMenuItem.Text = "Open";
			this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
			// 
			// removeMenuItem
			// 
			this.removeMenuItem.Text = "Remove";
			this.removeMenuItem.Click += new System.EventHandler(this.removeMenuItem_Click);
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
			this.columnHeader1.Text = "Cam";
			this.columnHeader1.Width = 84;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Status";
			this.columnHeader2.Width = 84;
			// 
			// IXCamList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.listView1);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "IXCamList";
			this.Text = "IXCamList";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IXCamList_KeyDown);
			this.ResumeLayout(false);

		}

		#endregion

		public IXCamList(ArrayList cams, bool isPublic, bool isFavorites)
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			this.cams = cams;
			this.isPublic = isPublic;
			// Only a favourite can be removed.
			if (!isFavorites)
			{
				menuItem1.MenuItems.Remove(removeMenuItem);
			}
			// Each column gets half the form width less 8 pixels; a width of 176 gives (176 - 8) /
			// 2 = 84, the designer's value.
			listView1.Columns[0].Width = (Width - 8) / 2;
			listView1.Columns[1].Width = (Width - 8) / 2;
			foreach (WebCam cam in cams)
			{
				ListViewItem item = new ListViewItem(cam.Name);
				item.SubItems.Add(cam.Online ? "Live" : "Offline");
				listView1.Items.Add(item);
			}

			new StylusEventHandler(listView1, new StylusEventHandler.HandleEvent(OpenCam));
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void IXCamList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				OpenCam();
			}
		}

		private void openMenuItem_Click(object sender, EventArgs e)
		{
			OpenCam();
		}

		private void OpenCam()
		{
			if (listView1.SelectedIndices.Count == 0)
			{
				return;
			}
			XCamViewer w = new XCamViewer((WebCam)cams[listView1.SelectedIndices[0]], isPublic);
			w.Owner = this;
			// ShowDialog blocks until the viewer closes, and the viewer is disposed right after.
			w.ShowDialog();
			w.Dispose();
		}

		private void removeMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedIndices.Count == 0)
			{
				return;
			}
			// The rows and the list keep the same order, so one index removes both.
			int index = listView1.SelectedIndices[0];
			Database.GetInstance().RemoveFavorite((WebCam)cams[index]);
			cams.RemoveAt(index);
			listView1.Items.RemoveAt(index);
		}
	}
}
