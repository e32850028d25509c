using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Samples.Location;
using TeltaTo.X_CAM_service;
using WindowsMobile.Devices;

namespace TeltaTo
{
	/// <summary>
	/// Shows the camera and captures about 2 frames a second. With DispatcherState.liveBroadcast
	/// false the frames and their GPS fixes go into an .ixm recording; with it true they are sent
	/// to the service, and the viewers' chat and Live Talk messages come back.
	/// </summary>
	public class BroadcasterView : BaseCamViewerFrom
	{
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem stopMenuItem;
        private PictureBox pictureBox1;
        private Label statusLabel;
        private System.Windows.Forms.Timer timer1;

		private WMCameraResolution resolution = new WMCameraResolution();
		private bool live = DispatcherState.liveBroadcast;
		private volatile bool stop;
		private Exception error;
		private int frameCount;
		/// <summary>
		/// The newest frame, which timer1 shows on the UI thread.
		/// </summary>
		private byte[] lastFrame;
		private byte[] shownFrame;
		/// <summary>
		/// Live frames not sent yet, at most DispatcherState.imageCacheSize.
		/// </summary>
		private List<byte[]> cache = new List<byte[]>();
		private Thread captureThread;
		private Thread senderThread;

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
            this.stopMenuItem = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.stopMenuItem);
            // 
            // stopMenuItem
            // 
            this.stopMenuItem.Text = "Stop";
            this.stopMenuItem.Click += new System.EventHandler(this.stopMenuItem_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(176, 158);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // statusLabel
            // 
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusLabel.ForeColor = System.Drawing.Color.White;
            this.statusLabel.Location = new System.Drawing.Point(0, 158);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(176, 22);
            this.statusLabel.Text = "Starting camera";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // BroadcasterView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.statusLabel);
            this.Menu = this.mainMenu1;
            this.Name = "BroadcasterView";
            this.Text = "Broadcast";
            this.ResumeLayout(false);

        }

        #endregion

		public BroadcasterView()
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
			resolution.Id = 0;
			resolution.Width = 176;
			resolution.Height = 144;
			broadcasterID = DispatcherState.UID;

			captureThread = new Thread(CaptureFrames);
			captureThread.Start();
			if (live)
			{
				senderThread = new Thread(SendFrames);
				senderThread.Start();
			}
		}

		/// <summary>
		/// Stop ends both threads; the recording is finished before the form goes.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			stop = true;
			timer1.Enabled = false;
			captureThread.Join();
			if (senderThread != null)
			{
				senderThread.Join();
			}
		}

		private void stopMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The .ixm file: Int32 frame count, the chars 'i','x','-','m', the resolution as a string,
		/// per frame an Int32 size and the JPEG, then per fix an Int32 frame index, a byte 3 and
		/// longitude, latitude and speed, then the end mark int.MaxValue.
		/// </summary>
		private void CaptureFrames()
		{
			BinaryWriter writer = null;
			MemoryStream fixes = new MemoryStream();
			BinaryWriter fixWriter = new BinaryWriter(fixes);
			try
			{
				Camera camera = new Camera(resolution.Width, resolution.Height);
				if (!live)
				{
					Directory.CreateDirectory(Database.FolderPath);
					writer = new BinaryWriter(File.Create(Database.FolderPath + "\\" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".ixm"));
					// The count is rewritten when recording stops.
					writer.Write(0);
					foreach (char c in "ix-m")
					{
						writer.Write(c);
					}
					writer.Write(resolution.Width + "x" + resolution.Height);
				}

				while (!stop)
				{
					byte[] frame = camera.CaptureFrame();
					if (live)
					{
						lock (cache)
						{
							cache.Add(frame);
							if (cache.Count > DispatcherState.imageCacheSize)
							{
								cache.RemoveAt(0);
							}
						}
					}
					else
					{
						writer.Write(frame.Length);
						writer.Write(frame);
						GpsPosition position = DispatcherState.useGps ? GPSHelper.GetInstance().Position : null;
						if (position != null)
						{
							fixWriter.Write(frameCount);
							fixWriter.Write((byte) 3);
							fixWriter.Write(position.Longitude);
							fixWriter.Write(position.Latitude);
							fixWriter.Write(position.Speed);
						}
					}
					lastFrame = frame;
					frameCount++;
					Thread.Sleep(500);
				}
			}
			catch (Exception e)
			{
				error = e;
				stop = true;
			}
			finally
			{
				if (writer != null)
				{
					fixWriter.Write(int.MaxValue);
					writer.Write(fixes.ToArray());
					writer.Seek(0, SeekOrigin.Begin);
					writer.Write(frameCount);
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Sends the cached frames packed as CaptureFrame.Images: one count byte, then per frame an
		/// Int16 length and the JPEG.
		/// </summary>
		private void SendFrames()
		{
			XCamServiceClient service = DispatcherState.service;
			try
			{
				service.StartBroadcast(DispatcherState.UID);
				while (!stop)
				{
					List<byte[]> frames;
					lock (cache)
					{
						// One count byte holds at most 255 frames.
						frames = cache.GetRange(0, Math.Min(cache.Count, 255));
						cache.RemoveRange(0, frames.Count);
					}
					if (frames.Count == 0)
					{
						Thread.Sleep(100);
						continue;
					}

					MemoryStream ms = new MemoryStream();
					BinaryWriter bw = new BinaryWriter(ms);
					bw.Write((byte) frames.Count);
					foreach (byte[] frame in frames)
					{
						bw.Write((Int16) frame.Length);
						bw.Write(frame);
					}
					CaptureFrame answer = service.SendFrames(DispatcherState.UID, ms.ToArray());

					if (answer.ChatText != null && answer.ChatText.Length > 0 && Database.GetInstance().AllowText)
					{
						AddChat(answer.ChatText);
					}
					if (answer.VoiceMessageWaiting && Database.GetInstance().AllowVoice)
					{
						byte[] sound = service.GetNextAudioMessage(DispatcherState.UID, DispatcherState.UID);
						if (sound != null && sound.Length > 0)
						{
							new AudioHelper(ZipUtils.DeCompress(sound)).PlayBack();
						}
					}
				}
			}
			catch (Exception e)
			{
				// The timer shows the error and closes the form.
				error = e;
				stop = true;
			}
			finally
			{
				try
				{
					service.StopBroadcast(DispatcherState.UID);
				}
				catch
				{
				}
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (stop)
			{
				timer1.Enabled = false;
				if (error != null)
				{
					MessageBox.Show(error.Message, DispatcherState.PRODUCT);
					Close();
				}
				return;
			}

			byte[] frame = lastFrame;
			if (frame != null && frame != shownFrame)
			{
				shownFrame = frame;
				Image shown = pictureBox1.Image;
				pictureBox1.Image = new Bitmap(new MemoryStream(frame));
				if (shown != null)
				{
					shown.Dispose();
				}
			}

			// The newest chat line replaces the frame count, cut like the viewer's.
			String txt = chatHistory.Count > 0 ? chatHistory[0] : null;
			if (txt == null)
			{
				txt = (live ? "Live: " : "Recording: ") + frameCount + " frames";
			}
			else if (txt.Length > ProgressScreen.MAX_CHARS)
			{
				txt = txt.Substring(0, ProgressScreen.MAX_CHARS - 2) + "..";
			}
			statusLabel.Text = txt;
		}
	}
}
