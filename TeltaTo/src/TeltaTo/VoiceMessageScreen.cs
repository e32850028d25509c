using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WindowsMobile.Devices;

namespace TeltaTo
{
	/// <summary>
	/// Records a Live Talk message from the microphone. AudioData is the recording as a PCM WAV;
	/// Cancelled stays true unless the user sends it.
	/// </summary>
	public class VoiceMessageScreen : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem cancelMenuItem;
		private MenuItem recordMenuItem;
		private Label statusLabel;
		private System.Windows.Forms.Timer timer1;

		public byte[] AudioData;
		public bool Cancelled = true;

		private Microphone microphone;
		private bool recording;
		private int seconds;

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
			this.recordMenuItem = new System.Windows.Forms.MenuItem();
			this.statusLabel = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
			this.mainMenu1.MenuItems.Add(this.recordMenuItem);
			// 
			// cancelMenuItem
			// 
			this.cancelMenuItem.Text = "Cancel";
			this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
			// 
			// recordMenuItem
			// 
			this.recordMenuItem.Text = "Record";
			this.recordMenuItem.Click += new System.EventHandler(this.recordMenuItem_Click);
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(4, 13);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(169, 44);
			this.statusLabel.Text = "Press Record to start recording a Live Talk message";
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// VoiceMessageScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.statusLabel);
			this.Menu = this.mainMenu1;
			this.Name = "VoiceMessageScreen";
			this.Text = "VoiceMessageScreen";
			this.ResumeLayout(false);

		}

		#endregion

		public VoiceMessageScreen(long broadcasterID)
		{
			InitializeComponent();
			Text = DispatcherState.PRODUCT;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			timer1.Enabled = false;
			if (recording)
			{
				recording = false;
				microphone.Stop();
			}
		}

		private void cancelMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The first press starts recording and turns the key into Send; the second sends.
		/// </summary>
		private void recordMenuItem_Click(object sender, EventArgs e)
		{
			if (!recording)
			{
				microphone = new Microphone();
				microphone.Start();
				recording = true;
				seconds = 0;
				statusLabel.Text = "Recording... 0 s";
				recordMenuItem.Text = "Send";
				timer1.Enabled = true;
				return;
			}
			recording = false;
			AudioData = CreateWav(microphone.Stop());
			Cancelled = false;
			Close();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			seconds++;
			statusLabel.Text = "Recording... " + seconds + " s";
		}

		/// <summary>
		/// Puts the 44-byte RIFF/WAVE header in the microphone's format before the samples.
		/// </summary>
		private byte[] CreateWav(byte[] samples)
		{
			int blockAlign = microphone.Channels * microphone.BitsPerSample / 8;
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(Encoding.ASCII.GetBytes("RIFF"));
			bw.Write(36 + samples.Length);
			bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			bw.Write(16);
			bw.Write((short)1);
			bw.Write(microphone.Channels);
			bw.Write(microphone.SampleRate);
			bw.Write(microphone.SampleRate * blockAlign);
			bw.Write((short)blockAlign);
			bw.Write(microphone.BitsPerSample);
			bw.Write(Encoding.ASCII.GetBytes("data"));
			bw.Write(samples.Length);
			bw.Write(samples);
			bw.Close();
			return ms.ToArray();
		}
	}
}
