/*
 * Plays a recorded file back as timed still frames with a GPS readout. DoPlayback walks the header
 * and every frame once, keeps the remaining bytes as GPS data and starts the timer. On each tick,
 * unless paused or stopped, ShowNextFrame reopens the file at filePos, decodes one frame into the
 * picture box and calls ShowGPSData, which picks the fix matching the frame count. A read error
 * sets stop and shows its message in the top label. Replay zeroes filePos and frameIndex so
 * reading starts over at the header.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using TeltaTo;
using Microsoft.WindowsMobile.Status;

namespace IX_Cam_Recorder
{
	/// <summary>
	/// Summary description for PlaybackScreen.
	/// </summary>
	public class PlaybackScreen : System.Windows.Forms.Form
	{
		private string ixmFile;
		private byte[] gpsData;
		/// <summary>
		/// Starts at 2 to match the 500 ms timer interval, because the key handler sets the
		/// interval to 1000 divided by this value.
		/// </summary>
		private int framesPerSecond = 2;
		private int frameIndex;
		/// <summary>
		/// Offset of the next frame's size prefix; 0 means the header must be read first.
		/// </summary>
		private long filePos;
		private int nFrames;
		private bool stop;
		private bool paused;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label bottomLabel;
		private System.Windows.Forms.Label topLabel;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MenuItem backMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem pauseMenuItem;
		private System.Windows.Forms.MenuItem replayMenuItem;
		private System.Windows.Forms.MenuItem stretchMenuItem;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem helpMenuItem;

		public PlaybackScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.pauseMenuItem = new System.Windows.Forms.MenuItem();
			this.replayMenuItem = new System.Windows.Forms.MenuItem();
			this.stretchMenuItem = new System.Windows.Forms.MenuItem();
			this.topLabel = new System.Windows.Forms.Label();
			this.bottomLabel = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.timer1 = new System.Windows.Forms.Timer();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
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
			this.menuItem1.MenuItems.Add(this.pauseMenuItem);
			this.menuItem1.MenuItems.Add(this.replayMenuItem);
			this.menuItem1.MenuItems.Add(this.menuItem3);
			this.menuItem1.MenuItems.Add(this.stretchMenuItem);
			this.menuItem1.MenuItems.Add(this.menuItem4);
			this.menuItem1.MenuItems.Add(this.helpMenuItem);
			this.menuItem1.Text = "Menu";
			// 
			// pauseMenuItem
			// 
			this.pauseMenuItem.Text = "Pause";
			this.pauseMenuItem.Click += new System.EventHandler(this.pauseMenuItem_Click);
			// 
			// replayMenuItem
			// 
			this.replayMenuItem.Text = "Replay";
			this.replayMenuItem.Click += new System.EventHandler(this.replayMenuItem_Click);
			// 
			// stretchMenuItem
			// 
			this.stretchMenuItem.Checked = true;
			this.stretchMenuItem.Text = "Stretch image";
			this.stretchMenuItem.Click += new System.EventHandler(this.stretchMenuItem_Click);
			// 
			// topLabel
			// 
			this.topLabel.BackColor = System.Drawing.Color.Black;
			this.topLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topLabel.ForeColor = System.Drawing.Color.White;
			this.topLabel.Location = new System.Drawing.Point(0, 0);
			this.topLabel.Name = "topLabel";
			this.topLabel.Size = new System.Drawing.Size(176, 22);
			this.topLabel.Text = "GPS";
			// 
			// bottomLabel
			// 
			this.bottomLabel.BackColor = System.Drawing.Color.Black;
			this.bottomLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomLabel.ForeColor = System.Drawing.Color.White;
			this.bottomLabel.Location = new System.Drawing.Point(0, 158);
			this.bottomLabel.Name = "bottomLabel";
			this.bottomLabel.Size = new System.Drawing.Size(176, 22);
			this.bottomLabel.Text = "Speed:";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Black;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Location = new System.Drawing.Point(0, 22);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(176, 136);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Text = "Help";
			this.helpMenuItem.Click += new System.EventHandler(this.helpMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "-";
			// 
			// PlaybackScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.bottomLabel);
			this.Controls.Add(this.topLabel);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "PlaybackScreen";
			this.Text = "Preview";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PlaybackScreen_KeyDown);
			this.ResumeLayout(false);

		}
		#endregion

		private void backMenuItem_Click(object sender, System.EventArgs e)
		{
			timer1.Enabled = false;
			this.Close();
		}

		public void DoPlayback(string file) {
			ixmFile = file;

			topLabel.Text = "Extracting GPS data...";
			
			try {
				// The file is closed also when a read or seek throws.
				using (FileStream f = File.OpenRead(file)) {
					BinaryReader r = new BinaryReader(f);
					// Header layout is an Int32 frame count, four chars and a length-prefixed
					// string, read here only to get past them.
					nFrames = r.ReadInt32();
					char[] fmtCode = new char[] {'i', 'x', '-', 'm'};
					for (int i=0; i<fmtCode.Length; i++) {
						r.ReadChar();
					}
					r.ReadString();
					// Each frame is an Int32 size and that many image bytes, so seeking by the
					// size leaves the stream at the GPS data after the last frame.
					for (int i=0; i<nFrames; i++) {
						int frameSize = r.ReadInt32();
						f.Seek(frameSize, SeekOrigin.Current);
					}

					gpsData = new byte[f.Length-f.Position];
					f.Read(gpsData, 0, gpsData.Length);
					r.Close();
					f.Close();
				}
			
				timer1.Enabled = true;

			} catch (Exception e) {
				stop = true;
				topLabel.Text = e.Message;

			}


		}

		private void ShowNextFrame() {
			try {
				// The file is closed also when a read or the bitmap throws.
				using (FileStream f = File.OpenRead(ixmFile)) {
					BinaryReader r = new BinaryReader(f);

					f.Seek(filePos, SeekOrigin.Begin);
					
					// At offset 0 the header is read again, which also refreshes nFrames; this is
					// how a replay starts over.
					if (filePos == 0) {
						nFrames = r.ReadInt32();
						char[] fmtCode = new char[] {'i', 'x', '-', 'm'};
						for (int i=0; i<fmtCode.Length; i++) {
							r.ReadChar();
						}
						r.ReadString();
					}

					int frameSize = r.ReadInt32();
					byte[] frameData = new byte[frameSize];
					r.Read(frameData, 0, frameData.Length);

					filePos = f.Position;
					
					MemoryStream ms = new MemoryStream(frameData);
					// The frame shown before is released once the new one is in place.
					Image shown = pictureBox1.Image;
					pictureBox1.Image = new Bitmap(ms);
					if (shown != null) {
						shown.Dispose();
					}
					r.Close();
					f.Close();
				}
				
				// Called before frameIndex is raised, so the first frame looks for fixes with
				// index below 0 and shows zeros.
				ShowGPSData();

				frameIndex++;

			} catch (Exception e) {
				stop = true;
				topLabel.Text = e.Message;
			}

		}

		/// <summary>
		/// GPS records are an Int32 frame index followed by a byte count and that many doubles. The
		/// scan restarts from the beginning every frame and keeps the last fix whose index is below
		/// frameIndex. With no such fix it shows zeros. A fix needs at least three doubles. The data
		/// may end after a fix, or hold no bytes at all, without the end mark.
		/// </summary>
		private void ShowGPSData() {
			MemoryStream s = new MemoryStream(gpsData);
			BinaryReader r = new BinaryReader(s);

			int pIndex = s.Length < 4 ? int.MaxValue : r.ReadInt32();
			double[] fix = new double[] {0, 0, 0};
			// Example: records with indices 0 and 3, and frameIndex 3. The loop reads fix 0, then
			// reads index 3, which is not below 3, and stops, so fix 0 is shown. At frameIndex 4,
			// fix 3 is read as well.
			while (pIndex<frameIndex && s.Position<s.Length) {
				int size = r.ReadByte();
				fix = new double[size];
				for (int i=0; i<fix.Length; i++) {
					fix[i] = r.ReadDouble();
				}
				pIndex = s.Position < s.Length ? r.ReadInt32() : int.MaxValue;

			}

			s.Close();
			r.Close();
			// With the #.0000 format a zero shows as .0000, with no leading digit.
			topLabel.Text = "Long: " + fix[0].ToString("#.0000") + " Lat: " + fix[1].ToString("#.0000");
			bottomLabel.Text = "Speed: " + (fix[2]*1.15077945).ToString("#0.00") + "\t" + this.framesPerSecond + " FPS";

		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// While paused the timer keeps ticking but reads nothing, so resuming continues at the
			// same frame.
			if (!stop && frameIndex < nFrames) {
				if (!paused) {
					ShowNextFrame();
				}
			

			} else {
				timer1.Enabled = false;
				topLabel.Text = "End of broadcast";
			}
		}

		private void pauseMenuItem_Click(object sender, System.EventArgs e)
		{
			paused = !paused;
			pauseMenuItem.Text = paused ? "Resume" : "Pause";
			if (paused) {
				bottomLabel.Text = "Paused";
			}
		}

		private void replayMenuItem_Click(object sender, System.EventArgs e)
		{
			paused = true;
			pauseMenuItem.Text = "Pause";

			// Zeroing filePos makes ShowNextFrame read the header again. The timer is re-enabled
			// because reaching the end turned it off.
			frameIndex = 0;
			filePos = 0;
			paused = false;
			timer1.Enabled = true;
		}

		private void stretchMenuItem_Click(object sender, System.EventArgs e)
		{
			stretchMenuItem.Checked = !stretchMenuItem.Checked;
			if (pictureBox1.SizeMode == PictureBoxSizeMode.StretchImage) {
				pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			} else {
				pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
			}
		}

		private void PlaybackScreen_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Frames per second stay between 1 and 10. For example, from 2 the Up key gives 3 and
			// an interval of 1000/3 = 333 ms. KeyPreview lets the form see these keys before its
			// controls.
			if (e.KeyCode == System.Windows.Forms.Keys.Up && framesPerSecond < 10) {
				framesPerSecond++;
				timer1.Interval = 1000/framesPerSecond;
			}
			if (e.KeyCode == System.Windows.Forms.Keys.Down && framesPerSecond > 1) {
				framesPerSecond--;
				timer1.Interval = 1000/framesPerSecond;
			}
		}

		private void helpMenuItem_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Use the up/down keys to increase/decrease the playback FPS", DispatcherState.PRODUCT);
		}

	}
}
