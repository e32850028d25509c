using System;
using Fenbelor.Mobile;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	/// <summary>
	/// State shared by the screens: the account, the service and the work handed to ProgressScreen.
	/// </summary>
	public static class DispatcherState
	{
		public const string PRODUCT = "Live Media";
		/// <summary>
		/// The gateway that activation asks for the connection URL.
		/// </summary>
		public const string SERVER_URL = "www.livemedia.example:80";

		/// <summary>
		/// Below 1 means there is no account.
		/// </summary>
		public static long UID;
		public static string uname;
		public static bool useGps;
		public static bool liveBroadcast;
		public static bool isRecorderApp;

		/// <summary>
		/// The work ProgressScreen runs, its input, its result and its error.
		/// </summary>
		public static int mode;
		public static object[] outData;
		public static object[] inData;
		public static Exception error;

		public static int imageCacheSize = 50;
		public static XCamServiceClient service = new XCamServiceClient();
		/// <summary>
		/// Empty until activation has run.
		/// </summary>
		public static string connectionURL = String.Empty;

		public static string GetDataSizeString(long size)
		{
			if (size < 1024)
			{
				return size + " B";
			}
			if (size < 1024 * 1024)
			{
				return (size / 1024.0).ToString("0.0") + " KB";
			}
			return (size / (1024.0 * 1024.0)).ToString("0.00") + " MB";
		}

		public static string GetDataUsageTotal()
		{
			return GetDataSizeString(Dispatcher.inData + Dispatcher.outData);
		}
	}
}
