using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Drawing.Imaging;

namespace IX_Cam_Recorder
{
	/// <summary>
	/// Summary description for UploadScreen.
	/// </summary>
	public class UploadScreen : System.Windows.Forms.Form
	{
		private bool done;
		private bool stop;
		private FileInfo selectedFile;
		private string progressText = "Starting upload";
		private long uploadCount;
		private System.Exception uploadException;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem backMenuItem;
		private System.Windows.Forms.MenuItem mainMenuItem;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MenuItem uploadMenuItem;
		private System.Windows.Forms.MenuItem previewMenuItem;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.MenuItem DeleteMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		
		public UploadScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Each column gets half the list width less 4 pixels, so the designer's 176-pixel list
			// gives two 84-pixel columns. This must run after InitializeComponent has sized the
			// list.
			columnHeader1.Width = listView1.Width / 2 - 4;
			columnHeader2.Width = listView1.Width / 2 - 4;
			
			PopulateList();
			listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);
			
		}

		/// <summary>
		/// Only the first selected row is used. When the selection is cleared, selectedFile and the
		/// enabled Menu keep the last pick, so the Menu actions have a file until it is deleted.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listView1.SelectedIndices.Count > 0) {
				mainMenuItem.Enabled = true;
				int i = listView1.SelectedIndices[0];
				selectedFile = (FileInfo)listView1.Items[i].Tag;
			}
		}

		/// <summary>
		/// Recordings are gathered from the livemedia folder under application data, then from a
		/// livemedia folder inside each root entry marked Temporary, such as a mounted storage
		/// card.
		/// </summary>
		private void PopulateList()
		{
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\livemedia";
			AddFiles(path);
			
			System.IO.DirectoryInfo rootDir = new System.IO.DirectoryInfo("\\");
			// Get all the file or directory of the root node.
			System.IO.FileSystemInfo[] root = rootDir.GetFileSystemInfos();
			for (int i = 0; i < root.Length; i++)
			{
				if ((root[i].Attributes & System.IO.FileAttributes.Temporary) == System.IO.FileAttributes.Temporary) {
					AddFiles(root[i].FullName + "\\livemedia");
				}
			}
		}

		/// <summary>
		/// A missing folder is skipped without error. Only *.ixm files are listed, and each row's
		/// Tag holds its FileInfo for the selection handler.
		/// </summary>
		private void AddFiles(string path) {
			if (!System.IO.Directory.Exists(path)) {
				return;
			}
			
			string[] ixmFileCollection = System.IO.Directory.GetFiles(path, "*.ixm");
			
			foreach (string file in ixmFileCollection) {
				FileInfo f = new FileInfo(file);
				string d = f.CreationTime.ToString("dd-MMM-yyyy HH:mm");
				ListViewItem lvi = new ListViewItem(d);
				lvi.SubItems.Add(TeltaTo.DispatcherState.GetDataSizeString(f.Length));
				lvi.Tag = f;
				listView1.Items.Add(lvi);
			}
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Streams the selected file as a POST body in 4096-byte chunks, updating uploadCount and
		/// progressText after each one. done is set whether the upload succeeds or fails.
		/// </summary>
		private void DoUpload()
		{
			try
			{

				long stamp = DateTime.Now.Ticks;

				string strUrl = @"http://www.livemedia.example/gps-beta/BroadcastUploadHandler.ashx?buid=" + TeltaTo.DispatcherState.UID + "&t=" + stamp;
				Uri uri = new Uri(strUrl);
				HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
				// 900000 ms is a 15-minute timeout.
				webRequest.Timeout = 900000;
				webRequest.Method = "POST";
				// ContentLength has to be set before GetRequestStream is called.
				webRequest.ContentLength = selectedFile.Length;
				webRequest.MediaType = "application/octet-stream";

				// The file is closed first, then the request stream, also when a Write fails.
				using (Stream s = webRequest.GetRequestStream())
				using (FileStream f = File.OpenRead(selectedFile.FullName))
				{
					// set the count to 0
					uploadCount = 0;

					byte[] bytes = new byte[4096];
					// read 4096 bytes from the file stream
					int size = f.Read(bytes, 0, bytes.Length);

					// The loop ends at end of file, or at the next chunk after Back sets stop.
					while (size > 0 && !stop)
					{
						// update the count
						uploadCount += size;
						// update the progress to the user
						progressText = uploadCount + " / " + selectedFile.Length;
						// write the bytes to the web service
						s.Write(bytes, 0, size);
						size = f.Read(bytes, 0, bytes.Length);
					}

					s.Flush();
					s.Close();
					f.Close();
				}
				// An error status from the server throws a WebException here.
				webRequest.GetResponse().Close();

				progressText = "File uploaded OK";

			}
			catch (System.Net.WebException) {
				// WebException must be caught before the general handler. Both handlers replace
				// the real exception with a fixed message.
				uploadException = new System.Exception("Internet connect failed");
			}
			catch (Exception)
			{
				uploadException = new System.Exception("Connection failed");
				progressText = "Error uploading: ";
			}

			done = true;
		}

		private void backMenuItem_Click(object sender, System.EventArgs e)
		{
			// stop is set before closing so that a running upload loop exits at its next chunk.
			stop = true;
			timer1.Enabled = false;
			this.Close();
		}

		/// <summary>
		/// The Menu is only enabled while a row picked since the last delete remains, so selectedFile is set here.
		/// </summary>
		private void uploadMenuItem_Click(object sender, System.EventArgs e)
		{
			FileUploadProgressScreen fup = new FileUploadProgressScreen(selectedFile);
			fup.Owner = this;
			fup.ShowDialog();
			fup.Dispose();
		}

		private void previewMenuItem_Click(object sender, System.EventArgs e)
		{
			PlaybackScreen ps = new PlaybackScreen();
			ps.Owner = this;
			ps.DoPlayback(selectedFile.FullName);
			ps.ShowDialog();
			ps.Dispose();
		}

		private void DeleteMenuItem_Click(object sender, System.EventArgs e)
		{
			string MsgBoxText = "Are you sure you want to delete this file?\r\nIf you have previous uploaded this file, check that it on the server.";
			string MsgBoxTitle = "Live Media";
			MessageBoxButtons Buttons = MessageBoxButtons.YesNo;
			DialogResult Result = MessageBox.Show(MsgBoxText, MsgBoxTitle, Buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (Result == DialogResult.Yes){
				// The file is removed from disk first, then its row, which may no longer be selected.
				File.Delete(selectedFile.FullName);
				foreach (ListViewItem lvi in listView1.Items) {
					if (lvi.Tag == selectedFile) {
						listView1.Items.Remove(lvi);
						break;
					}
				}
				// Play and Upload need a row picked again.
				selectedFile = null;
				mainMenuItem.Enabled = false;
			}

		}
		#region Windows Form Designer generated code

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.backMenuItem = new System.Windows.Forms.MenuItem();
			this.mainMenuItem = new System.Windows.Forms.MenuItem();
			this.uploadMenuItem = new System.Windows.Forms.MenuItem();
			this.previewMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.DeleteMenuItem = new System.Windows.Forms.MenuItem();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.backMenuItem);
			this.mainMenu1.MenuItems.Add(this.mainMenuItem);
			// 
			// backMenuItem
			// 
			this.backMenuItem.Text = "Back";
			this.backMenuItem.Click += new System.EventHandler(this.backMenuItem_Click);
			// 
			// mainMenuItem
			// 
			this.mainMenuItem.Enabled = false;
			this.mainMenuItem.MenuItems.Add(this.uploadMenuItem);
			this.mainMenuItem.MenuItems.Add(this.previewMenuItem);
			this.mainMenuItem.MenuItems.Add(this.menuItem1);
			this.mainMenuItem.MenuItems.Add(this.DeleteMenuItem);
			this.mainMenuItem.Text = "Menu";
			// 
			// uploadMenuItem
			// 
			this.uploadMenuItem.Text = "Upload file";
			this.uploadMenuItem.Click += new System.EventHandler(this.uploadMenuItem_Click);
			// 
			// previewMenuItem
			// 
			this.previewMenuItem.Text = "Play recording";
			this.previewMenuItem.Click += new System.EventHandler(this.previewMenuItem_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// DeleteMenuItem
			// 
			this.DeleteMenuItem.Text = "Delete file";
			this.DeleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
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
			this.columnHeader1.Text = "Date";
			this.columnHeader1.Width = 90;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 82;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// UploadScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.listView1);
			this.Menu = this.mainMenu1;
			this.Name = "UploadScreen";
			this.Text = "Broadcasts";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
