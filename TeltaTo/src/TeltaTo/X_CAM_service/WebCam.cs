namespace TeltaTo.X_CAM_service
{
	/// <summary>
	/// A user's cam as the service lists it.
	/// </summary>
	public class WebCam
	{
		public long Uid { get; set; }
		public string Name { get; set; }
		public bool Online { get; set; }
	}

	/// <summary>
	/// What the service answers a frame request with: Images packed as one count byte, then per image
	/// an Int16 length and the JPEG bytes; the new chat lines; whether a voice message waits.
	/// </summary>
	public class CaptureFrame
	{
		public byte[] Images { get; set; }
		public bool VoiceMessageWaiting { get; set; }
		public string[] ChatText { get; set; }
	}

	/// <summary>
	/// A file a user shares.
	/// </summary>
	public class SharedFile
	{
		public string Name { get; set; }
		public long Size { get; set; }
	}
}
