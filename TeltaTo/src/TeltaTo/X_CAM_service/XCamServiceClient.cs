using System.Collections;
using Fenbelor.Mobile;

namespace TeltaTo.X_CAM_service
{
	/// <summary>
	/// The webcam service's proxy: each method is one Dispatcher call on the connection URL.
	/// </summary>
	public class XCamServiceClient
	{
		public const int SERVICE_ID = 1;

		public enum Method
		{
			GetGateway = 1, Register, Login, GetPublicCamStats, GetPublicCams, GetAvailableBroadcasters,
			ConnectToBroadcaster, DisconnectFromBroadcaster, GetNextFrame, GetNextAudioMessage, BroadcastText,
			SendVoiceMessage, SetMessageSettings, GetSharedFiles, GetWebCams, ReportAbuse, GetNewestVersion,
			Invite, StartBroadcast, SendFrames, StopBroadcast
		}

		public static void SetUserSockets(bool useSockets)
		{
			Dispatcher.UseSockets = useSockets;
		}

		private static object Invoke(Method method, params object[] parameters)
		{
			return Dispatcher.invoke(DispatcherState.connectionURL, SERVICE_ID, (int)method, parameters);
		}

		/// <summary>
		/// Asks the main server for the gateway that later calls go to.
		/// </summary>
		public string GetGateway()
		{
			return (string)Dispatcher.invoke(DispatcherState.SERVER_URL, SERVICE_ID, (int)Method.GetGateway, new object[0]);
		}

		public long Register(string uname, string password)
		{
			return (long)Invoke(Method.Register, uname, password);
		}

		public long Login(string uname, string password)
		{
			return (long)Invoke(Method.Login, uname, password);
		}

		/// <summary>
		/// Live cams and all cams.
		/// </summary>
		public string[] GetPublicCamStats(int catID)
		{
			return (string[])Invoke(Method.GetPublicCamStats, catID);
		}

		public ArrayList GetPublicCams(int catID, string filter)
		{
			return (ArrayList)Invoke(Method.GetPublicCams, catID, filter);
		}

		/// <summary>
		/// Live buddies, all buddies, then the buddies' WebCams; a negative uid asks for the counts alone.
		/// </summary>
		public ArrayList GetAvailableBroadcasters(long uid, bool liveOnly)
		{
			return (ArrayList)Invoke(Method.GetAvailableBroadcasters, uid, liveOnly);
		}

		/// <summary>
		/// Returns the session type, 0 for a live stream.
		/// </summary>
		public int ConnectToBroadcaster(long uid, long broadcasterID)
		{
			return (int)Invoke(Method.ConnectToBroadcaster, uid, broadcasterID);
		}

		public void DisconnectFromBroadcaster(long uid, long broadcasterID)
		{
			Invoke(Method.DisconnectFromBroadcaster, uid, broadcasterID);
		}

		public CaptureFrame GetNextFrame(long uid, long broadcasterID, byte flags)
		{
			return (CaptureFrame)Invoke(Method.GetNextFrame, uid, broadcasterID, flags);
		}

		/// <summary>
		/// The next zipped WAV for uid, or an empty array.
		/// </summary>
		public byte[] GetNextAudioMessage(long uid, long broadcasterID)
		{
			return (byte[])Invoke(Method.GetNextAudioMessage, uid, broadcasterID);
		}

		public void BroadcastText(long uid, long broadcasterID, string text)
		{
			Invoke(Method.BroadcastText, uid, broadcasterID, text);
		}

		/// <summary>
		/// to is -1 for everyone in the session.
		/// </summary>
		public void SendVoiceMessage(long uid, long broadcasterID, byte[] zippedWav, int to)
		{
			Invoke(Method.SendVoiceMessage, uid, broadcasterID, zippedWav, to);
		}

		public void SetMessageSettings(long uid, bool allowText, bool allowVoice, string autoResponse)
		{
			Invoke(Method.SetMessageSettings, uid, allowText, allowVoice, autoResponse);
		}

		public ArrayList GetSharedFiles(long uid, bool own)
		{
			return (ArrayList)Invoke(Method.GetSharedFiles, uid, own);
		}

		/// <summary>
		/// The current WebCams of the given users, who become uid's buddies.
		/// </summary>
		public ArrayList GetWebCams(long uid, long[] uids)
		{
			return (ArrayList)Invoke(Method.GetWebCams, uid, uids);
		}

		public void ReportAbuse(long uid, long camUid)
		{
			Invoke(Method.ReportAbuse, uid, camUid);
		}

		/// <summary>
		/// The download URL of a version newer than version, or null.
		/// </summary>
		public string GetNewestVersion(string version)
		{
			return (string)Invoke(Method.GetNewestVersion, version);
		}

		public void Invite(long uid, string contact, bool bySms)
		{
			Invoke(Method.Invite, uid, contact, bySms);
		}

		public void StartBroadcast(long uid)
		{
			Invoke(Method.StartBroadcast, uid);
		}

		/// <summary>
		/// Sends frames packed as CaptureFrame.Images; the answer holds the viewers' chat and voice flag.
		/// </summary>
		public CaptureFrame SendFrames(long uid, byte[] images)
		{
			return (CaptureFrame)Invoke(Method.SendFrames, uid, images);
		}

		public void StopBroadcast(long uid)
		{
			Invoke(Method.StopBroadcast, uid);
		}
	}
}
