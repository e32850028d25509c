/*
 * Exercises the client's calls against an XCamServer that each test instance starts on a free port
 * in its constructor. The constructor points DispatcherState.connectionURL at the server, and
 * Dispose stops the server and restores the saved URL. The shared collection keeps these tests
 * from running alongside others that change the same static state.
 */
using System;
using System.Collections;
using System.IO;
using TeltaTo;
using TeltaTo.X_CAM_service;
using XCamService;
using Xunit;

// Goes through the real Dispatcher and XCamServiceClient to the service stand-in, started in-process.
[Collection("DispatcherState")]
public class ServiceTest : IDisposable
{
	/// <summary>
	/// With "2.0" as the newest version, GetNewestVersion returns null for "2.0" and this link for
	/// "1.9.1".
	/// </summary>
	private XCamServer server = new XCamServer("2.0", "http://www.livemedia.example/download");
	private XCamServiceClient service = new XCamServiceClient();
	private string savedURL = DispatcherState.connectionURL;

	public ServiceTest()
	{
		DispatcherState.connectionURL = "127.0.0.1:" + server.Start(0);
	}

	public void Dispose()
	{
		server.Stop();
		DispatcherState.connectionURL = savedURL;
	}

	/// <summary>
	/// Layout: one count byte, then for each image a 16-bit length and its bytes; {1,2,3} and {4}
	/// give 2, 3, 0, 1, 2, 3, 1, 0, 4 with BinaryWriter's little-endian short.
	/// </summary>
	private static byte[] Pack(params byte[][] images)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write((byte)images.Length);
		foreach (byte[] image in images)
		{
			bw.Write((short)image.Length);
			bw.Write(image);
		}
		return ms.ToArray();
	}

	[Fact]
	public void ValuesOfEachKindRoundTrip()
	{
		long ann = service.Register("ann", "pw1"), bob = service.Register("bob", "pw2");
		// Ids are handed out from 1 in registration order.
		Assert.Equal(new long[] { 1, 2 }, new long[] { ann, bob });
		Assert.Equal(bob, service.Login("bob", "pw2"));
		Assert.Null(service.GetNewestVersion("2.0"));
		Assert.Equal("http://www.livemedia.example/download", service.GetNewestVersion("1.9.1"));

		// 99 is not registered, so only bob comes back.
		WebCam cam = Assert.IsType<WebCam>(Assert.Single(service.GetWebCams(ann, new long[] { bob, 99 })));
		Assert.Equal(new object[] { bob, "bob", false }, new object[] { cam.Uid, cam.Name, cam.Online });

		service.StartBroadcast(bob);
		Assert.Equal(new[] { "1", "2" }, service.GetPublicCamStats(0));
		Assert.Equal(new ArrayList { 1, 1 }, service.GetAvailableBroadcasters(-ann, false));
		Assert.True(((WebCam)service.GetAvailableBroadcasters(ann, false)[2]).Online);
		Assert.Equal(0, service.ConnectToBroadcaster(ann, bob));

		service.BroadcastText(ann, bob, "hi");
		service.SendVoiceMessage(ann, bob, new byte[] { 9, 8 }, -1);
		// The broadcaster's answer carries the chat and the voice flag for it, but no images.
		CaptureFrame answer = service.SendFrames(bob, Pack(new byte[] { 1, 2, 3 }, new byte[] { 4 }));
		Assert.Equal(new[] { "ann: hi" }, answer.ChatText);
		Assert.True(answer.VoiceMessageWaiting);
		Assert.Empty(answer.Images);
		Assert.Equal(new byte[] { 9, 8 }, service.GetNextAudioMessage(bob, bob));
		// A voice message is given out once; the second call returns an empty array.
		Assert.Empty(service.GetNextAudioMessage(bob, bob));

		CaptureFrame frame = service.GetNextFrame(ann, bob, 5);
		Assert.Equal(Pack(new byte[] { 1, 2, 3 }, new byte[] { 4 }), frame.Images);
		Assert.Equal(new[] { "ann: hi" }, frame.ChatText);
		Assert.False(frame.VoiceMessageWaiting);

		service.StopBroadcast(bob);
		Assert.Equal("The broadcast has ended", Assert.Throws<Exception>(() => service.GetNextFrame(ann, bob, 5)).Message);

		// A float keeps its kind; a string array's null element, which the format can't hold, goes as "".
		Assert.Equal(1.5f, Fenbelor.Mobile.Serializer.deserialize(Fenbelor.Mobile.Serializer.serialize(1.5f)));
		Assert.Equal(new[] { "a", "" }, Fenbelor.Mobile.Serializer.deserialize(Fenbelor.Mobile.Serializer.serialize(new[] { "a", null })));
	}
}
