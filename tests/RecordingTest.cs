/*
 * Tests the recorder end to end, using a folder of coloured images as camera input and an
 * in-process XCamServer for upload and live broadcast. Setup runs at the start of each test and
 * builds a new temp folder, then points the environment variables at it. Record drives
 * BroadcasterView until enough frames are counted and returns the single .ixm file it wrote; Play
 * steps PlaybackScreen through that file one tick at a time. DispatcherState is static, so each
 * test sets useGps, liveBroadcast, UID and connectionURL before creating a form, and resets
 * several of them afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IX_Cam_Recorder;
using TeltaTo;
using TeltaTo.X_CAM_service;
using XCamService;
using Xunit;

// Records through BroadcasterView from the camera stand-in and plays the file with PlaybackScreen;
// broadcasts live to the service stand-in.
[Collection("DispatcherState")]
public class RecordingTest
{
	/// <summary>
	/// Play compares frame i with colors[i % 3], so playback must repeat the images in file order:
	/// the fourth frame is Red again.
	/// </summary>
	static readonly Color[] colors = { Color.Red, Color.Lime, Color.Blue };

	/// <summary>
	/// Root folder of the current test; each test deletes it at its end.
	/// </summary>
	static string dir;

	// Sets up a fresh ApplicationData and a camera folder of three coloured images.
	static void Setup()
	{
		// Clears a folder left behind by an earlier test that failed before its own
		// Directory.Delete.
		if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
		dir = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"));
		string cam = Path.Combine(dir, "cam");
		Directory.CreateDirectory(cam);
		for (int i = 0; i < colors.Length; i++)
		{
			// Play reads pixel (88, 72), which exists only if the picture shown in playback is
			// larger than these 64 by 48 frames.
			using (Bitmap b = new Bitmap(64, 48))
			{
				using (Graphics g = Graphics.FromImage(b)) g.Clear(colors[i]);
				b.Save(Path.Combine(cam, i + ".png"));
			}
		}
		Environment.SetEnvironmentVariable("CAMERA_DIR", cam);
		// Without MONO_IOMAP the recording's backslash path is one file name inside dir.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
		// The GPS test expects this fix to show as Lat 52.5000 and Long 13.4000.
		File.WriteAllText(Path.Combine(dir, "track"), "52.5 13.4 10\n");
		Environment.SetEnvironmentVariable("GPS_TRACK", Path.Combine(dir, "track"));
	}

	// Records frames, then returns the one recording's path.
	static string Record(int frames)
	{
		// Set before the view is created, because BroadcastsLiveAndShowsChat turns it on in the
		// same shared static state.
		DispatcherState.liveBroadcast = false;
		BroadcasterView view = new BroadcasterView();
		view.Show();
		while (Fresh.Get<int>(view, "frameCount") < frames) Thread.Sleep(100);
		// One tick by hand once enough frames are counted; afterwards the status must begin
		// "Recording: " and a frame must be shown.
		Fresh.Call(view, "timer1_Tick", null, EventArgs.Empty);
		Assert.StartsWith("Recording: ", Fresh.Get<Label>(view, "statusLabel").Text);
		Assert.NotNull(Fresh.Get<PictureBox>(view, "pictureBox1").Image);
		view.Close();
		view.Dispose();
		// AllDirectories finds the file whether its path became nested folders or a single name
		// inside dir.
		string[] files = Directory.GetFiles(dir, "*.ixm", SearchOption.AllDirectories);
		// Passes only because Setup gives each recording a new, empty dir.
		Assert.Single(files);
		return files[0];
	}

	// Plays the file tick by tick; checks each frame's colour and returns the top label per tick.
	static string[] Play(string file)
	{
		PlaybackScreen ps = new PlaybackScreen();
		ps.DoPlayback(file);
		int n = Fresh.Get<int>(ps, "nFrames");
		// Record asked for at least 4 frames, so fewer means frames were lost.
		Assert.True(n >= 4, "frames: " + n);
		string[] shown = new string[n];
		for (int i = 0; i < n; i++)
		{
			Fresh.Call(ps, "timer1_Tick", null, EventArgs.Empty);
			// The top label is the failure message, since it says why playback stopped.
			Assert.False(Fresh.Get<bool>(ps, "stop"), Fresh.Get<Label>(ps, "topLabel").Text);
			Color c = ((Bitmap)Fresh.Get<PictureBox>(ps, "pictureBox1").Image).GetPixel(88, 72);
			Color want = colors[i % 3];
			// The summed difference over R, G and B must stay below 60; for example (250, 5, 0)
			// against Red gives 5 + 5 + 0 = 10 and passes.
			Assert.True(Math.Abs(c.R - want.R) + Math.Abs(c.G - want.G) + Math.Abs(c.B - want.B) < 60, "frame " + i + ": " + c);
			shown[i] = Fresh.Get<Label>(ps, "topLabel").Text + " / " + Fresh.Get<Label>(ps, "bottomLabel").Text;
		}
		// One tick past the last frame must report the end.
		Fresh.Call(ps, "timer1_Tick", null, EventArgs.Empty);
		Assert.Equal("End of broadcast", Fresh.Get<Label>(ps, "topLabel").Text);
		ps.Dispose();
		return shown;
	}

	[Fact]
	public void RecordsAndPlaysWithAndWithoutGps()
	{
		Setup();
		DispatcherState.useGps = true;
		GPSHelper.Init();
		// Waits up to 50 × 100 ms, five seconds, for the first fix from the track file.
		for (int i = 0; i < 50 && GPSHelper.GetInstance().Position == null; i++) Thread.Sleep(100);
		string[] shown = Play(Record(4));
		// Stopped before the second half, which records without GPS.
		GPSHelper.Dispose();
		// The reader shows the fix of the frame before.
		Assert.StartsWith("Long: .0000 Lat: .0000", shown[0]);
		// Every tick after the first shows the fix from the track.
		for (int i = 1; i < shown.Length; i++)
			Assert.StartsWith("Long: 13.4000 Lat: 52.5000 / Speed: 11.51", shown[i]);

		// A new dir, so the second Record again finds exactly one file.
		Setup();
		DispatcherState.useGps = false;
		shown = Play(Record(4));
		Assert.All(shown, s => Assert.StartsWith("Long: .0000 Lat: .0000", s));
		Directory.Delete(dir, true);
	}

	[Fact]
	public void UploadsARecordingAndReportsARefusal()
	{
		Setup();
		DispatcherState.useGps = false;
		FileInfo file = new FileInfo(Record(4));
		XCamServer server = new XCamServer(null, null);
		// Start(0) returns the port the server listens on, used by both the proxy and
		// connectionURL.
		int port = server.Start(0);
		// What http_proxy does for the recorder: the upload host reaches the stand-in.
		System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", port);
		DispatcherState.connectionURL = "127.0.0.1:" + port;
		// ann + 1 is not registered, since ann is the only account.
		long ann = DispatcherState.service.Register("ann", "pw");
		// ann's upload is stored; one for an account the service does not know is refused.
		foreach (long uid in new long[] { ann, ann + 1 })
		{
			DispatcherState.UID = uid;
			// The upload starts without further calls: the loop below only waits for done.
			FileUploadProgressScreen fup = new FileUploadProgressScreen(file);
			while (!Fresh.Get<bool>(fup, "done")) Thread.Sleep(100);
			// The tick reports the result in a box and stops the timer.
			Assert.Equal(1, Fresh.Boxes(DialogResult.OK, delegate { Fresh.Call(fup, "timer1_Tick", null, EventArgs.Empty); }));
			Exception error = Fresh.Get<Exception>(fup, "uploadException");
			// The stored upload leaves no exception; the refused one reports this message.
			Assert.Equal(uid == ann ? null : "Internet connect failed", error == null ? null : error.Message);
			fup.Dispose();
		}
		ArrayList shared = DispatcherState.service.GetSharedFiles(ann, true);
		// The refused upload added nothing, so ann has exactly one shared file with the
		// recording's size.
		Assert.Equal(file.Length, ((SharedFile)Assert.Single(shared)).Size);
		server.Stop();
		DispatcherState.connectionURL = String.Empty;
		DispatcherState.UID = 0;
		Directory.Delete(dir, true);
	}

	[Fact]
	public void DeletesThePickedFileAfterTheSelectionIsCleared()
	{
		Setup();
		DispatcherState.useGps = false;
		string file = Record(4);
		UploadScreen screen = new UploadScreen();
		screen.Show();
		ListView list = Fresh.Get<ListView>(screen, "listView1");
		Assert.Single(list.Items);
		// Selecting and then deselecting leaves no selection; the delete must still remove the
		// file that was picked.
		list.Items[0].Selected = true;
		list.Items[0].Selected = false;
		// Exactly one confirmation box, answered Yes.
		Assert.Equal(1, Fresh.Boxes(DialogResult.Yes, delegate { Fresh.Call(screen, "DeleteMenuItem_Click", null, EventArgs.Empty); }));
		Assert.False(File.Exists(file));
		Assert.Empty(list.Items);
		screen.Dispose();
		Directory.Delete(dir, true);
	}

	[Fact]
	public void BroadcastsLiveAndShowsChat()
	{
		Setup();
		XCamServer server = new XCamServer(null, null);
		// Restored at the end, so later tests see the earlier URL.
		string savedURL = DispatcherState.connectionURL;
		DispatcherState.connectionURL = "127.0.0.1:" + server.Start(0);
		XCamServiceClient service = DispatcherState.service;
		// ann broadcasts and bob watches.
		long ann = service.Register("ann", "pw"), bob = service.Register("bob", "pw");
		DispatcherState.UID = ann;
		DispatcherState.liveBroadcast = true;
		// Lets bob's text reach the broadcaster's status label.
		Database.GetInstance().AllowText = true;
		BroadcasterView view = new BroadcasterView();
		view.Show();
		for (int i = 0; ; i++)
		{
			Thread.Sleep(200);
			// Retries every 200 ms until the broadcast is known; on the 21st failure the exception
			// is rethrown.
			try { service.ConnectToBroadcaster(bob, ann); break; }
			catch (Exception) { if (i == 20) throw; }
		}
		CaptureFrame frame = service.GetNextFrame(bob, ann, 5);
		// Polls up to 20 more times until a frame carries images.
		for (int i = 0; i < 20 && frame.Images.Length == 0; i++) { Thread.Sleep(200); frame = service.GetNextFrame(bob, ann, 5); }
		Assert.True(frame.Images[0] > 0);
		// Bytes 1 and 2 give the first image's length and the image starts at offset 3, so this
		// decodes it and fails if it is not a valid image.
		new Bitmap(new MemoryStream(frame.Images, 3, BitConverter.ToInt16(frame.Images, 1))).Dispose();
		service.BroadcastText(bob, ann, "hello there");
		Thread.Sleep(1500);
		Fresh.Call(view, "timer1_Tick", null, EventArgs.Empty);
		Assert.Equal("bob: hello there", Fresh.Get<Label>(view, "statusLabel").Text);
		view.Close();
		view.Dispose();
		// After the view closes, the broadcast is gone and GetNextFrame throws.
		Assert.Throws<Exception>(() => service.GetNextFrame(bob, ann, 5));
		server.Stop();
		DispatcherState.connectionURL = savedURL;
		DispatcherState.liveBroadcast = false;
		DispatcherState.UID = 0;
		Directory.Delete(dir, true);
	}
}
