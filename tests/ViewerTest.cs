/*
 * Tests the viewer-side forms: recording a voice message from a WAV file named by MIC_WAV, the
 * chat screen, removing a favourite, AudioHelper playback, and XCamViewer against an in-process
 * XCamServer. The forms are driven by calling their private handlers and fields through Fresh and
 * reflection rather than through user input. DispatcherState, Database and the environment
 * variables are static, process-wide state that the tests set as they go.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TeltaTo;
using TeltaTo.X_CAM_service;
using Xunit;

// Shares the process environment and Database with the other tests that set them.
[Collection("DispatcherState")]
public class ViewerTest
{

	/// <summary>
	/// A 16-bit mono WAV of 8000 Hz whose samples are the bytes 0, 1, 2, ...
	/// </summary>
	static byte[] Wav(int dataLength, out byte[] samples)
	{
		samples = new byte[dataLength];
		for (int i = 0; i < dataLength; i++)
		{
			// The cast wraps, so sample 256 is 0 again.
			samples[i] = (byte)i;
		}
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		// 36 is the 4 bytes of "WAVE" plus the 24-byte fmt chunk plus the 8-byte data header.
		w.Write("RIFF".ToCharArray()); w.Write(36 + dataLength); w.Write("WAVEfmt ".ToCharArray());
		// PCM, one channel, 8000 Hz; the byte rate 16000 is 8000 samples × 2 bytes, and the block
		// align is 2.
		w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
		w.Write("data".ToCharArray()); w.Write(dataLength); w.Write(samples);
		return ms.ToArray();
	}

	[Fact]
	public void VoiceMessageIsAWavOfTheMicrophoneSamples()
	{
		byte[] samples;
		string mic = Path.GetTempFileName();
		// 32000 bytes is two seconds at 16000 bytes a second.
		File.WriteAllBytes(mic, Wav(32000, out samples));
		Environment.SetEnvironmentVariable("MIC_WAV", mic);
		VoiceMessageScreen frm = new VoiceMessageScreen(5);
		Fresh.Call(frm, "recordMenuItem_Click", null, EventArgs.Empty);
		// The data checked below still has to match this file's samples even though the file is
		// deleted here.
		File.Delete(mic);
		Thread.Sleep(500);
		// The second click ends the recording.
		Fresh.Call(frm, "recordMenuItem_Click", null, EventArgs.Empty);

		Assert.False(frm.Cancelled);
		BinaryReader r = new BinaryReader(new MemoryStream(frm.AudioData));
		Assert.Equal("RIFF", new string(r.ReadChars(4)));
		// The RIFF size excludes the 8 bytes of "RIFF" and the size field.
		Assert.Equal(frm.AudioData.Length - 8, r.ReadInt32());
		Assert.Equal("WAVEfmt ", new string(r.ReadChars(8)));
		Assert.Equal(16, r.ReadInt32());
		Assert.Equal(1, r.ReadInt16());
		Assert.Equal(1, r.ReadInt16());
		Assert.Equal(8000, r.ReadInt32());
		Assert.Equal(16000, r.ReadInt32());
		Assert.Equal(2, r.ReadInt16());
		Assert.Equal(16, r.ReadInt16());
		Assert.Equal("data", new string(r.ReadChars(4)));
		int length = r.ReadInt32();
		// The data follows a 44-byte header.
		Assert.Equal(frm.AudioData.Length - 44, length);
		// Half a second at 16000 bytes a second, less than the whole file.
		Assert.InRange(length, 7000, 31999);
		byte[] expected = new byte[length];
		// The recorded data must be the leading bytes of the microphone samples, in order.
		Array.Copy(samples, expected, length);
		Assert.Equal(expected, r.ReadBytes(length));
		frm.Dispose();
	}

	[Fact]
	public void CancelledRecordingGivesNoAudio()
	{
		byte[] samples;
		string mic = Path.GetTempFileName();
		File.WriteAllBytes(mic, Wav(16000, out samples));
		Environment.SetEnvironmentVariable("MIC_WAV", mic);
		VoiceMessageScreen frm = new VoiceMessageScreen(5);
		Fresh.Call(frm, "recordMenuItem_Click", null, EventArgs.Empty);
		File.Delete(mic);
		// Cancelling while the recording runs must leave no audio.
		Fresh.Call(frm, "cancelMenuItem_Click", null, EventArgs.Empty);
		Assert.True(frm.Cancelled);
		Assert.Null(frm.AudioData);
	}

	[Fact]
	public void ChatSendsTheLineButNotAnEmptyOne()
	{
		ChatScreen chat = new ChatScreen(new string[] { "new", "old" }, 5);
		// History lines are joined with \r\n in the order given.
		Assert.Equal("new\r\nold", Fresh.Get<TextBox>(chat, "historyTB").Text);
		Fresh.Call(chat, "sendMenuItem_Click", null, EventArgs.Empty);
		// With the message box empty, sending sets no message.
		Assert.Null(chat.Message);

		chat = new ChatScreen(new string[0], 5);
		Fresh.Get<TextBox>(chat, "messageTB").Text = "hello";
		Fresh.Call(chat, "sendMenuItem_Click", null, EventArgs.Empty);
		Assert.Equal("hello", chat.Message);
	}

	[Fact]
	public void RemoveTakesTheCamOutOfTheFavourites()
	{
		// Database saves under ApplicationData: keep it out of the runner's home.
		string dir = Path.Combine(Path.GetTempPath(), "viewertest" + Guid.NewGuid());
		// Set before GetInstance, since Database saves under ApplicationData.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
		Database db = Database.GetInstance();
		WebCam cam = new WebCam { Uid = 424242, Name = "fav", Online = true };
		db.AddFavorite(cam);
		ArrayList favs = new ArrayList(db.Favorites);
		// The list is built over a copy of the favourites; both that copy and db.Favorites must
		// lose the cam.
		IXCamList list = new IXCamList(favs, false, true);
		list.Show();
		ListView view = Fresh.Get<ListView>(list, "listView1");
		int rows = view.Items.Count;
		// Row order follows favs, so the cam's index in favs is its row.
		view.Items[favs.IndexOf(cam)].Selected = true;
		Fresh.Call(list, "removeMenuItem_Click", null, EventArgs.Empty);

		Assert.Equal(rows - 1, view.Items.Count);
		Assert.False(favs.Contains(cam));
		foreach (WebCam fav in db.Favorites)
		{
			Assert.NotEqual(424242, fav.Uid);
		}
		list.Dispose();
		Directory.Delete(dir, true);
	}

	[Fact]
	public void AudioHelperPlaysAndReturns()
	{
		// Without a null sound device PlaySync never returns on a machine with no sound card.
		string conf = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/alsa-null.conf"));
		// Without the config file the test returns without playing anything.
		if (!File.Exists(conf))
		{
			return;
		}
		Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", conf);
		byte[] samples;
		// 1600 bytes is a tenth of a second.
		AudioHelper ah = new AudioHelper(Wav(1600, out samples));
		Thread t = new Thread(ah.PlayBack);
		t.Start();
		// Fails if playback has not returned within ten seconds.
		Assert.True(t.Join(10000));
	}
	[Fact]
	public void ViewerShowsTheBroadcastAndSavesASnapshot()
	{
		XCamService.XCamServer server = new XCamService.XCamServer(null, null);
		DispatcherState.connectionURL = "127.0.0.1:" + server.Start(0);
		XCamServiceClient service = DispatcherState.service;
		long ann = service.Register("ann", "a");
		DispatcherState.UID = service.Register("bob", "b");
		service.StartBroadcast(ann);
		XCamViewer viewer = new XCamViewer(new WebCam { Uid = ann, Name = "ann", Online = true }, true);
		// The viewer connects on its own after construction.
		while (!Fresh.Get<bool>(viewer, "connected"))
			Thread.Sleep(50);
		MemoryStream jpeg = new MemoryStream();
		new System.Drawing.Bitmap(20, 10).Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
		MemoryStream packed = new MemoryStream();
		BinaryWriter w = new BinaryWriter(packed);
		// Same layout as ServiceTest's Pack: one image, its 16-bit length, then the JPEG bytes.
		w.Write((byte)1); w.Write((short)jpeg.Length); w.Write(jpeg.ToArray());
		System.Drawing.Image first = null;
		// The second frame replaces the first, which is released.
		for (int i = 0; i < 2; i++)
		{
			service.SendFrames(ann, packed.ToArray());
			// Waits until the viewer has fetched the frame, so the tick has something to show.
			while (Fresh.Get<IList>(viewer, "frames").Count == 0)
				Thread.Sleep(50);
			Fresh.Call(viewer, "timer1_Tick", null, EventArgs.Empty);
			Assert.Equal(20, Fresh.Get<PictureBox>(viewer, "pictureBox1").Image.Width);
			first = first ?? Fresh.Get<PictureBox>(viewer, "pictureBox1").Image;
		}
		// Reading Width of a disposed GDI+ image throws ArgumentException, which shows the first
		// frame was released.
		Assert.Throws<ArgumentException>(() => first.Width);
		Assert.Equal("Live Stream - ann", Fresh.Get<Label>(viewer, "statusLabel").Text);

		// The first snapshot's notice box is not wanted here.
		typeof(XCamViewer).GetField("firstSnapshot", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Snapshots go under Personal/Live-Media; the earlier listing lets the test pick out the
		// single new file.
		string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Live-Media";
		string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
		Fresh.Call(viewer, "snapShotMenuItem_Click", null, EventArgs.Empty);
		string shot = Assert.Single(System.Linq.Enumerable.Except(Directory.GetFiles(folder), before));

		// Sends that the service refuses are told in the chat history, which the status line shows.
		service.StopBroadcast(ann);
		// The field is declared on BaseCamViewerFrom, so it is looked up there.
		typeof(BaseCamViewerFrom).GetField("textMessage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer, "hi");
		Fresh.Call(viewer, "SendTextMessage");
		// The newest history entry is at index 0.
		Assert.Equal("Text not sent: ann is not broadcasting", Fresh.Get<System.Collections.Generic.List<string>>(viewer, "chatHistory")[0]);
		typeof(BaseCamViewerFrom).GetField("audioMessage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer, new byte[] { 1 });
		Fresh.Call(viewer, "SendAudioMessage");
		Assert.Equal("Voice not sent: ann is not broadcasting", Fresh.Get<System.Collections.Generic.List<string>>(viewer, "chatHistory")[0]);
		Fresh.Call(viewer, "backMenuItem_Click", null, EventArgs.Empty);

		// A cam that is not public can't be reported.
		XCamViewer friend = new XCamViewer(new WebCam { Uid = ann, Name = "ann" }, false);
		// Without the public flag, reportUserMenuItem must be missing from menuItem1's items.
		Assert.DoesNotContain(Fresh.Get<MenuItem>(friend, "reportUserMenuItem"), System.Linq.Enumerable.Cast<MenuItem>(Fresh.Get<MenuItem>(friend, "menuItem1").MenuItems));
		Fresh.Call(friend, "backMenuItem_Click", null, EventArgs.Empty);
		server.Stop();
		// Reset so that later tests do not reach the stopped server.
		DispatcherState.connectionURL = String.Empty;
		File.Delete(shot);
	}
}
