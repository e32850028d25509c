/*
 * Shows another user's camera feed. The constructor starts ImageUpdater on a background thread.
 * That thread connects to the broadcaster and polls GetNextFrame. It unpacks each reply into
 * Bitmaps queued in frames, plays waiting voice messages and adds chat lines. On the UI thread,
 * timer1 takes one queued frame per tick into pictureBox1, shows the newest chat line and adjusts
 * its own interval. The two threads share stop, paused and error: stop ends the loop, paused makes
 * it idle, and error is displayed by the timer once the loop has stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using TeltaTo.X_CAM_service;
using System.Drawing;
using TeltaTo.Properties;
using Image = System.Drawing.Image;


namespace TeltaTo
{
	/// <summary>
	/// Current user is viewing some body else's content
	/// 
	/// </summary>
	public class XCamViewer : BaseCamViewerFrom
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem backMenuItem;
		private PictureBox pictureBox1;
		private Label statusLabel;
		private System.Windows.Forms.Timer timer1;
		private MenuItem menuItem1;
		private MenuItem chatMnuItem;
		private MenuItem voiceMenuItem;
		private MenuItem snapShotMenuItem;
		private MenuItem stretchImageMenuItem;
		private MenuItem addFavoriteMenuItem;
		private MenuItem sharedFilesMenuItem;
		private MenuItem reportUserMenuItem;
		private MenuItem menuItem2;
		private MenuItem menuItem3;
		private MenuItem menuItem4;

		/// <summary>
		/// Set by Back, by closing, and by the loop's own failure handler; the loop checks it once
		/// per pass and the timer stops on seeing it.
		/// </summary>
		private bool stop;
		/// <summary>
		/// First-in, first-out queue of decoded frames: the worker appends under a lock and the
		/// timer removes index 0. Each Bitmap is disposed once a later frame replaces it on screen.
		/// </summary>
		private List<Bitmap> frames = new List<Bitmap>();
		private Exception error;
		/// <summary>
		/// Value returned by ConnectToBroadcaster. The code treats 0 as a live stream that is
		/// stretched to fit, and 1 as a slideshow with long delays.
		/// </summary>
		private int sessionType;
		private bool paused;
		private bool connected;
		/// <summary>
		/// Makes the first displayed frame replace the splash screen and set the status text and
		/// size mode exactly once.
		/// </summary>
		private bool firstTime = true;
		/// <summary>
		/// Static, so the "saved to" message appears once per process, even across several viewers.
		/// </summary>
		private static bool firstSnapshot = true;
        private WebCam selectedCam;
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
            this.chatMnuItem = new System.Windows.Forms.MenuItem();
            this.voiceMenuItem = new System.Windows.Forms.MenuItem();
            this.addFavoriteMenuItem = new System.Windows.Forms.MenuItem();
            this.sharedFilesMenuItem = new System.Windows.Forms.MenuItem();
            this.snapShotMenuItem = new System.Windows.Forms.MenuItem();
            this.stretchImageMenuItem = new System.Windows.Forms.MenuItem();
            this.reportUserMenuItem = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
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
            this.menuItem1.MenuItems.Add(this.chatMnuItem);
            this.menuItem1.MenuItems.Add(this.voiceMenuItem);
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.MenuItems.Add(this.addFavoriteMenuItem);
            this.menuItem1.MenuItems.Add(this.sharedFilesMenuItem);
            this.menuItem1.MenuItems.Add(this.snapShotMenuItem);
            this.menuItem1.MenuItems.Add(this.menuItem3);
            this.menuItem1.MenuItems.Add(this.stretchImageMenuItem);
            this.menuItem1.MenuItems.Add(this.menuItem4);
            this.menuItem1.MenuItems.Add(this.reportUserMenuItem);
            this.menuItem1.Text = "Menu";
            // 
            // chatMnuItem
            // 
            this.chatMnuItem.Text = "Chat";
            this.chatMnuItem.Click += new System.EventHandler(this.chatMnuItem_Click);
            // 
            // voiceMenuItem
            // 
            this.voiceMenuItem.Text = "Live Talk";
            this.voiceMenuItem.Click += new System.EventHandler(this.voiceMenuItem_Click);
            // 
            // addFavoriteMenuItem
            // 
            this.addFavoriteMenuItem.Text = "Add to favorites";
            this.addFavoriteMenuItem.Click += new System.EventHandler(this.addFavoriteMenuItem_Click);
            // 
            // sharedFilesMenuItem
            // 
            this.sharedFilesMenuItem.Text = "Shared files...";
            this.sharedFilesMenuItem.Click += new System.EventHandler(this.sharedFilesMenuItem_Click);
            // 
            // snapShotMenuItem
            // 
            this.snapShotMenuItem.Text = "Snapshot";
            this.snapShotMenuItem.Click += new System.EventHandler(this.snapShotMenuItem_Click);
            // 
            // stretchImageMenuItem
            // 
            this.stretchImageMenuItem.Checked = true;
            this.stretchImageMenuItem.Text = "Fit screen";
            this.stretchImageMenuItem.Click += new System.EventHandler(this.stretchImageMenuItem_Click);
            // 
            // reportUserMenuItem
            // 
            this.reportUserMenuItem.Text = "Report abuse";
            this.reportUserMenuItem.Click += new System.EventHandler(this.reportUserMenuItem_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(176, 180);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusLabel.ForeColor = System.Drawing.Color.White;
            this.statusLabel.Location = new System.Drawing.Point(0, 158);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(176, 22);
            this.statusLabel.Text = "Waiting for image stream";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "-";
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "-";
            // 
            // XCamViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.pictureBox1);
            this.Menu = this.mainMenu1;
            this.Name = "XCamViewer";
            this.Text = "IX-Cam";
            this.ResumeLayout(false);

        }

        #endregion

		public XCamViewer(WebCam selectedCam, bool isPublic)
		{
			InitializeComponent();
			if (!isPublic)
			{
				// Without public access the report item is removed, so reportUserMenuItem_Click
				// cannot be reached.
				menuItem1.MenuItems.Remove(reportUserMenuItem);
			}
			this.pictureBox1.Image = Resources.teltato_splash;
			this.Text = DispatcherState.PRODUCT;
            this.selectedCam = selectedCam;			
			broadcasterID = selectedCam.Uid;

			// Socket use is switched on only for this server URL; OnClosing switches it off again.
			if (DispatcherState.connectionURL == DispatcherState.SERVER_URL)
			{
				XCamServiceClient.SetUserSockets(true);
			}

			// Started last, after broadcasterID and selectedCam are set, because ImageUpdater and
			// the timer read them.
			new Thread(ImageUpdater).Start();
		}

		/// <summary>
		/// Called when the app moves to another screen.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			// While inactive, the worker sleeps 10 seconds per pass instead of fetching frames.
			paused = true;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			paused = false;
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// The worker exits at its next loop check; disabling the timer stops UI updates on the
			// closing form.
			stop = true;
			timer1.Enabled = false;
			XCamServiceClient.SetUserSockets(false);
		}

		private void backMenuItem_Click(object sender, EventArgs e)
		{
			stop = true;
			Close();
		}

		/// <summary>
		/// Update The image shown on screen
		/// </summary>
		private void ImageUpdater()
		{
			XCamServiceClient service = DispatcherState.service;
			int sessionFlags = 2;
			int errorCount = 0;
			try
			{
				sessionType = service.ConnectToBroadcaster(DispatcherState.UID, broadcasterID);
				// The value sent as a byte with every GetNextFrame call: 5 when sessionType is 0,
				// and 1 for any other type.
				sessionFlags = (sessionType == 0 ? 5 : 1);

				int sleepTime = 100;
				connected = true;

				while (!stop)
				{
					// Only slideshows throttle: with 3 or more queued frames the loop waits 10 000
					// ms after a batch, otherwise 1000 ms. Other session types keep the 100 ms set
					// above.
					if (sessionType == 1)
					{
						/* 
						 * if there are 3 or more image in the buffer 
						 * slow down image capture
						 */
						if (frames.Count > 2)
						{
							sleepTime = 10000;
						}
						else
						{
							sleepTime = 1000;
						}
					}

					if (paused)
					{
						// After the form is reactivated, up to 10 seconds may pass before the next
						// fetch.
						Thread.Sleep(10000);
					}
					else
					{
						try
						{
							CaptureFrame frame = service.GetNextFrame(DispatcherState.UID, broadcasterID, (byte) sessionFlags);
							// Images is packed as one count byte, then for each image a
							// little-endian 16-bit length followed by that many bytes of encoded
							// image. For example, 02, length 1500 plus 1500 bytes, then length 900
							// plus 900 bytes gives two Bitmaps.
							if (frame.Images.Length != 0)
							{
								MemoryStream ms = new MemoryStream(frame.Images);
								ms.Seek(0, SeekOrigin.Begin);

								BinaryReader br = new BinaryReader(ms);
								int imageCount = br.ReadByte();

								for (int i = 0; i < imageCount; i++)
								{
									Int16 length = br.ReadInt16();
									byte[] data = new byte[length];
									br.Read(data, 0, length);
									MemoryStream imageBuf = new MemoryStream(data);
									imageBuf.Seek(0, SeekOrigin.Begin);
									Bitmap bitmap = new Bitmap(imageBuf);
									// The timer takes frames out on the UI thread.
									lock (frames)
									{
										// The lock pairs with the one in timer1_Tick, which
										// removes frames on the UI thread.
										frames.Add(bitmap);
									}

									imageBuf.Close();
								}

								br.Close();
							}
							if (frame.VoiceMessageWaiting)
							{
								//Get the audio content
								byte[] sound = service.GetNextAudioMessage(DispatcherState.UID, broadcasterID);
								if (sound != null && sound.Length > 0)
								{
	                                //Unzip the audio
	                                sound = ZipUtils.DeCompress(sound);                                
	                                AudioHelper ah = new AudioHelper(sound);
	                                ah.PlayBack();                                
								}
							}

							if (frame.ChatText != null && frame.ChatText.Length > 0)
							{
							    // AddChat inserts each line at index 0, so the last line of this
							    // batch becomes chatHistory[0], which the timer shows.
							    AddChat(frame.ChatText);
							}


							if (frame.Images.Length != 0)
							{
								// The loop sleeps only after a reply that carried images; an empty
								// reply is followed at once by the next poll.
								Thread.Sleep(sleepTime);
							}
							// Reset after every pass without an exception. Only five
							// OverflowExceptions in a row are rethrown: four failures followed by
							// one success start the count again. Any other exception goes straight
							// to the outer catch.
							errorCount = 0;

						}
						catch (OverflowException)
						{
							errorCount++;
							if (errorCount == 5)
							{
								throw;
							}
						}
					}
				}//while
			}
			catch (Exception e)
			{
				// Kept for timer1_Tick, which shows the message and closes the form on its next
				// tick.
				error = e;
				stop = true;
				connected = false;
			}
			finally
			{
				try
				{
					// Runs on every exit, whether by stop or by failure; a failing disconnect is
					// ignored so that nothing is thrown from the worker thread.
					service.DisconnectFromBroadcaster(DispatcherState.UID, broadcasterID);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Update the UI
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer1_Tick(object sender, EventArgs e)
		{
			// Only a stored error closes the form from here; a stop set by the user just disables
			// the timer, because Close is already under way.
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

			//Check the text history
		    String txt = chatHistory.Count > 0 ? chatHistory[0] : null;
            // The label changes only when the newest chat line differs. Over-long text is cut to
            // MAX_CHARS - 2 characters plus "..": with a limit of 20, a 30-character line shows
            // its first 18 characters and "..".
            if (txt != null)
			{
				if (statusLabel.Text != txt)
				{
                    if (txt.Length > ProgressScreen.MAX_CHARS)
					{
                        txt = txt.Substring(0, ProgressScreen.MAX_CHARS - 2) + "..";
					}
					statusLabel.Text = txt;
				}
			}

			if (frames.Count > 0)
			{

				// Clearing the splash image here leaves shown null below, so the splash resource
				// is not disposed.
				if (firstTime)
				{
					firstTime = false;
					String connectedTo = sessionType == 0
								?
								"Live Stream"
								:
								"Slideshow";
					connectedTo += " - " + selectedCam.Name;
                    if (connectedTo.Length > ProgressScreen.MAX_CHARS)
					{
                        connectedTo = connectedTo.Substring(0, ProgressScreen.MAX_CHARS - 2) + "..";
					}
					statusLabel.Text = connectedTo;
					pictureBox1.Image = null;
					if (sessionType == 1)
					{
						pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
						stretchImageMenuItem.Checked = false;
					}
					else
					{
						pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
						stretchImageMenuItem.Checked = true;
					}
				}

				// Frames are shown first in, first out; the frame shown before is released.
				Image shown = pictureBox1.Image;
				lock (frames)
				{
					// Takes the oldest queued frame; the removal happens inside the lock so it
					// cannot overlap the worker's Add.
					pictureBox1.Image = frames[0];
					frames.RemoveAt(0);
				}
				if (shown != null)
				{
					// The frame previously shown is no longer referenced anywhere else, so it is
					// released here.
					shown.Dispose();
				}


				// A slideshow waits 10 seconds before the next frame and skips the interval logic
				// below. On a tick with an empty queue, the code below sets the interval back to
				// 1000 ms, so a slideshow picks up a new frame within a second.
				if (sessionType == 1)
				{
					timer1.Interval = 10000;
					return;
				}
			}

			// For a live stream with more than 5 queued frames, the timer ticks every 500 ms, two
			// frames a second, to drain the queue; otherwise it ticks once a second.
			if (frames.Count > 5)
			{
				timer1.Interval = 500;
			}
			else
			{
				timer1.Interval = 1000;
			}
		}

		/// <summary>
		/// Launch the chat window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chatMnuItem_Click(object sender, EventArgs e)
		{
			ShowChatScreen();
		}

		/// <summary>
		/// Launch the voice recorder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void voiceMenuItem_Click(object sender, EventArgs e)
		{
			ShowVoiceRecorder();
		}

		/// <summary>
		/// Take a snapshot
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void snapShotMenuItem_Click(object sender, EventArgs e)
		{
			// Nothing is saved until some image is shown.
			if (pictureBox1.Image == null)
			{
				return;
			}

            String folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Live-Media";
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			int index = 1;
			// Finds the first unused number: if snapshot1.jpg and snapshot2.jpg exist, the new
			// file is snapshot3.jpg.
			while (File.Exists(folder + @"\snapshot" + index + ".jpg"))
			{
				index++;
			}

			try
			{
				String fullPath = folder + @"\snapshot" + index + ".jpg";
				// A clone is saved, so the save does not use the displayed Bitmap that the timer
				// may dispose.
				using (Bitmap bmp = (Bitmap) pictureBox1.Image.Clone())
				// Saved through a stream, so the path is the file system's own, as Directory's is.
				using (FileStream file = File.Create(fullPath))
				{
					bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
				// Any exception from the clone or the save skips this message and shows the
				// failure message instead.
				if(firstSnapshot)
				{
					firstSnapshot=false;
					MessageBox.Show("Snapshots saved to\r\n" + folder, DispatcherState.PRODUCT);
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Failed to save snapshot", DispatcherState.PRODUCT);
			}

		}

		/// <summary>
		/// Toggle image stretch on/off
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void stretchImageMenuItem_Click(object sender, EventArgs e)
		{
			// A checked "Fit screen" item means StretchImage; unchecked means CenterImage.
			if (!stretchImageMenuItem.Checked)
			{
				pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
				stretchImageMenuItem.Checked = true;
			}
			else
			{
				stretchImageMenuItem.Checked = false;
				pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			}
		}

        /// <summary>
        /// Add the webcam to the favorites list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addFavoriteMenuItem_Click(object sender, EventArgs e)
        {
            Database.GetInstance().AddFavorite(selectedCam);            
        }

        /// <summary>
        /// Launch the dialog showing files this broadcaster is sharing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sharedFilesMenuItem_Click(object sender, EventArgs e)
        {
            // Pausing stops the worker from fetching while the request and the file list are open;
            // the finally block resumes it on every return path.
            paused = true;
            try
            {
                DispatcherState.mode = 15;
                DispatcherState.outData = new object[] { selectedCam.Uid, false};
                // A false result returns quietly, without reading the error or the data.
                if (!ProgressScreen.ShowProgress(this))
                {
                    return;
                }
                if (DispatcherState.error != null)
                {
                    MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
                    return;
                }
                // On success, inData[0] is expected to hold the list of shared items.
                ArrayList items = (ArrayList)DispatcherState.inData[0];
                if (items.Count == 0)
                {
                    MessageBox.Show("Sorry, the selected user is not sharing any files");
                    return;
                }


                FileView fileView = new FileView(items, false);
                fileView.Owner = this;
                fileView.ShowDialog();

                fileView.Dispose();
            }
            finally
            {
                paused = false;
            }
        }

        /// <summary>
        /// Launch a report abuse dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reportUserMenuItem_Click(object sender, EventArgs e)
        {
            // The stream is paused while the dialog is open. A completed report ends the stream
            // and closes the viewer; otherwise viewing resumes.
            paused = true;
            ReportAbuseDialog dlg = new ReportAbuseDialog(selectedCam);
            dlg.Owner = this;
            dlg.ShowDialog();
            bool reported = dlg.Reported;
            dlg.Dispose();

            //Close the viewer is the user was reported
            if (reported)
            {
                stop = true;
                Close();
            }
            else
            {
                paused = false;
            }
        }
        
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            
        }
	}
}
