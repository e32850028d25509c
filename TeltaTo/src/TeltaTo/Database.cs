/*
 * Keeps one shared settings object, loaded on first request from settings.dat in a livemedia
 * folder under the application data folder. The file holds an eight-item ArrayList in a fixed
 * order that GetInstance and Save must both keep. The first three items belong to DispatcherState,
 * not to this object. Favorites are WebCam objects kept unique by Uid, and each change to them
 * saves the whole file.
 */
using System;
using System.Collections;
using System.IO;
using Fenbelor.Mobile;
using TeltaTo.X_CAM_service;

namespace TeltaTo
{
	/// <summary>
	/// The settings that Live Media and IX Cam Recorder share, kept in one file beside the recordings.
	/// </summary>
	public class Database
	{
		private static Database instance;

		public string Password;
		public bool AllowText = true;
		public bool AllowVoice = true;
		public string AutoResponse = "Sorry, I am not accepting messages at the moment.";
		public ArrayList Favorites = new ArrayList();

		public static string FolderPath
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\livemedia"; }
		}

		private static string FilePath
		{
			get { return FolderPath + "\\settings.dat"; }
		}

		/// <summary>
		/// Loads the file once and sets the account in DispatcherState.
		/// </summary>
		public static Database GetInstance()
		{
			if (instance == null)
			{
				instance = new Database();
				if (File.Exists(FilePath))
				{
					// The casts assume the order Save writes: UID, user name, connection URL,
					// password, two flags, auto response, favorites. An item of another type makes
					// its cast throw.
					ArrayList values = (ArrayList)Serializer.deserialize(File.ReadAllBytes(FilePath));
					DispatcherState.UID = (long)values[0];
					DispatcherState.uname = (string)values[1];
					DispatcherState.connectionURL = (string)values[2];
					instance.Password = (string)values[3];
					instance.AllowText = (bool)values[4];
					instance.AllowVoice = (bool)values[5];
					instance.AutoResponse = (string)values[6];
					instance.Favorites = (ArrayList)values[7];
				}
			}
			return instance;
		}

		public void Save()
		{
			Directory.CreateDirectory(FolderPath);
			ArrayList values = new ArrayList(new object[] { DispatcherState.UID, DispatcherState.uname,
				DispatcherState.connectionURL, Password, AllowText, AllowVoice, AutoResponse, Favorites });
			File.WriteAllBytes(FilePath, Serializer.serialize(values));
		}

		public bool IsRegistered()
		{
			// A UID of 0 or less, the default before settings load, counts as no account.
			return DispatcherState.UID > 0;
		}

		/// <summary>
		/// Adds the cam once per Uid and saves.
		/// </summary>
		public void AddFavorite(WebCam cam)
		{
			if (FindFavorite(cam.Uid) == null)
			{
				Favorites.Add(cam);
				Save();
			}
		}

		public void RemoveFavorite(WebCam cam)
		{
			// When no favorite has this Uid, Remove gets null and removes nothing, but the file is
			// still saved.
			Favorites.Remove(FindFavorite(cam.Uid));
			Save();
		}

		private WebCam FindFavorite(long uid)
		{
			foreach (WebCam fav in Favorites)
			{
				if (fav.Uid == uid)
				{
					return fav;
				}
			}
			return null;
		}
	}
}
