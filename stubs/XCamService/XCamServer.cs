// Stand-in for the webcam service's server: the service's state and its Dispatcher methods
// (XCamServiceClient), kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fenbelor.Mobile;
using TeltaTo.X_CAM_service;
using Method = TeltaTo.X_CAM_service.XCamServiceClient.Method;

namespace XCamService
{
	public partial class XCamServer
	{
		private class Account
		{
			public long Uid;
			public string Name, Password;
			public bool AllowText = true, AllowVoice = true;
			public string AutoResponse = "Sorry, I am not accepting messages at the moment.";
			public long[] Buddies = new long[0];
			public List<SharedFile> Files = new List<SharedFile>();
			/// <summary>
			/// The live broadcast: its members (the broadcaster and the viewers) by uid; null when not broadcasting.
			/// </summary>
			public Dictionary<long, Member> Live;
		}

		/// <summary>
		/// What waits for one member of a broadcast (the broadcaster or a viewer).
		/// </summary>
		private class Member
		{
			public Queue<byte[]> Frames = new Queue<byte[]>();
			public List<string> Chat = new List<string>();
			public Queue<byte[]> Voice = new Queue<byte[]>();
		}

		private const int MAX_FRAMES = 10;
		private readonly object state = new object();
		private readonly List<Account> accounts = new List<Account>();
		private readonly List<string> reports = new List<string>();
		private readonly List<string> invitations = new List<string>();
		private readonly string newestVersion;
		private readonly string downloadUrl;

		/// <summary>
		/// GetNewestVersion answers downloadUrl to versions older than newestVersion (null: no update).
		/// </summary>
		public XCamServer(string newestVersion, string downloadUrl)
		{
			this.newestVersion = newestVersion;
			this.downloadUrl = downloadUrl;
		}

		/// <summary>
		/// Reads a Dispatcher body and answers the serialized result, or the serialized exception.
		/// </summary>
		private byte[] Call(byte[] body, string host)
		{
			MemoryStream ms = new MemoryStream(body);
			BinaryReader br = new BinaryReader(ms);
			br.ReadByte();
			int serviceID = br.ReadInt32();
			Method method = (Method)br.ReadByte();
			object[] p = new object[br.ReadByte()];
			for (int i = 0; i < p.Length; i++)
				p[i] = Serializer.deserialize(ms);
			object result;
			try
			{
				if (serviceID != XCamServiceClient.SERVICE_ID)
					throw new Exception("Unknown service " + serviceID);
				lock (state)
				{
					result = Invoke(method, p, host);
					Monitor.PulseAll(state);
				}
			}
			catch (Exception e)
			{
				Log(method.ToString(), "failed: " + e.Message);
				result = e;
			}
			return Serializer.serialize(result);
		}

		private Account Get(long uid)
		{
			if (uid < 1 || uid > accounts.Count)
				throw new Exception("Unknown user " + uid);
			return accounts[(int)uid - 1];
		}

		private List<Account> Existing(long[] uids)
		{
			return new List<long>(uids).FindAll(x => x >= 1 && x <= accounts.Count).ConvertAll(x => accounts[(int)x - 1]);
		}

		private static WebCam Cam(Account account)
		{
			return new WebCam { Uid = account.Uid, Name = account.Name, Online = account.Live != null };
		}

		private static Dictionary<long, Member> Live(Account broadcaster)
		{
			if (broadcaster.Live == null)
				throw new Exception(broadcaster.Name + " is not broadcasting");
			return broadcaster.Live;
		}

		/// <summary>
		/// The broadcaster's auto response, as a chat line for the sender uid.
		/// </summary>
		private static void AutoRespond(Account broadcaster, long uid)
		{
			Member sender;
			if (broadcaster.Live.TryGetValue(uid, out sender))
				sender.Chat.Add(broadcaster.Name + ": " + broadcaster.AutoResponse);
		}

		/// <summary>
		/// The frame answer for a member: the given images, the chat lines new for it (then cleared), the voice flag.
		/// </summary>
		private static CaptureFrame Take(Member member, byte[] images)
		{
			CaptureFrame frame = new CaptureFrame { Images = images, ChatText = member.Chat.ToArray(), VoiceMessageWaiting = member.Voice.Count > 0 };
			member.Chat.Clear();
			return frame;
		}

		/// <summary>
		/// Runs one method under the lock; p holds the parameters in XCamServiceClient's order, most
		/// of them starting with the caller's uid and the broadcaster's uid.
		/// </summary>
		private object Invoke(Method m, object[] p, string host)
		{
			string what = m.ToString(), name = p.Length > 0 ? p[0] as string : null;
			long uid = p.Length > 0 && p[0] is long ? (long)p[0] : 0, bid = p.Length > 1 && p[1] is long ? (long)p[1] : 0;
			Account account;
			Dictionary<long, Member> session;
			Member me;
			ArrayList cams;
			CaptureFrame frame;
			int count;
			switch (m)
			{
				case Method.GetGateway:
					Log(what, "-> " + host);
					return host;
				case Method.Register:
					if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty((string)p[1]))
						throw new Exception("Enter a user name and a password");
					if (accounts.Exists(x => x.Name == name))
						throw new Exception("The user name " + name + " is taken");
					account = new Account { Uid = accounts.Count + 1, Name = name, Password = (string)p[1] };
					accounts.Add(account);
					Log(what, "name=" + name + " -> uid " + account.Uid);
					return account.Uid;
				case Method.Login:
					account = accounts.Find(x => x.Name == name);
					if (account == null || account.Password != (string)p[1])
						throw new Exception("Wrong user name or password");
					Log(what, "name=" + name + " -> uid " + account.Uid);
					return account.Uid;
				case Method.GetPublicCamStats:
					string[] stats = { accounts.FindAll(x => x.Live != null).Count.ToString(), accounts.Count.ToString() };
					Log(what, "cat=" + p[0] + " -> live " + stats[0] + ", all " + stats[1]);
					return stats;
				case Method.GetPublicCams:
					string filter = (string)p[1];
					cams = new ArrayList(accounts.FindAll(x => filter == null || x.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ConvertAll(Cam));
					Log(what, "cat=" + p[0] + " filter=" + filter + " -> " + cams.Count + " cams");
					return cams;
				case Method.GetAvailableBroadcasters:
					// A negative uid (MainUI's poll) asks for the two counts alone.
					List<Account> buddies = Existing(Math.Abs(uid) >= 1 && Math.Abs(uid) <= accounts.Count ? Get(Math.Abs(uid)).Buddies : new long[0]);
					count = buddies.FindAll(x => x.Live != null).Count;
					cams = new ArrayList { count, buddies.Count };
					if (uid >= 0)
						cams.AddRange(buddies.ConvertAll(Cam));
					Log(what, "uid=" + uid + " -> live " + count + ", all " + buddies.Count);
					return cams;
				case Method.GetWebCams:
					Get(uid).Buddies = (long[])p[1] ?? new long[0];
					cams = new ArrayList(Existing(Get(uid).Buddies).ConvertAll(Cam));
					Log(what, "uid=" + uid + " uids=" + String.Join(",", Get(uid).Buddies) + " -> " + cams.Count + " cams");
					return cams;
				case Method.StartBroadcast:
					Get(uid).Live = new Dictionary<long, Member> { { uid, new Member() } };
					Log(what, "uid=" + uid);
					return null;
				case Method.StopBroadcast:
					Get(uid).Live = null;
					Log(what, "uid=" + uid);
					return null;
				case Method.ConnectToBroadcaster:
					session = Live(Get(bid));
					if (!session.ContainsKey(uid))
						session[uid] = new Member();
					Log(what, "uid=" + uid + " bid=" + bid + " -> " + (session.Count - 1) + " viewers");
					return 0;
				case Method.DisconnectFromBroadcaster:
					if (Get(bid).Live != null)
						Get(bid).Live.Remove(uid);
					Log(what, "uid=" + uid + " bid=" + bid);
					return null;
				case Method.SendFrames:
					session = Live(Get(uid));
					BinaryReader br = new BinaryReader(new MemoryStream((byte[])p[1]));
					count = ((byte[])p[1]).Length == 0 ? 0 : br.ReadByte();
					for (int i = 0; i < count; i++)
					{
						byte[] jpeg = br.ReadBytes(br.ReadInt16());
						foreach (KeyValuePair<long, Member> viewer in session)
						{
							if (viewer.Key != uid)
								viewer.Value.Frames.Enqueue(jpeg);
							if (viewer.Value.Frames.Count > MAX_FRAMES)
								viewer.Value.Frames.Dequeue();
						}
					}
					frame = Take(session[uid], new byte[0]);
					Log(what, "uid=" + uid + " images=" + count + " viewers=" + (session.Count - 1) + " -> chat " + frame.ChatText.Length + ", voice " + frame.VoiceMessageWaiting);
					return frame;
				case Method.GetNextFrame:
					// Waits up to 1 s for something new, since the viewer polls again at once after an empty answer.
					account = Get(bid);
					DateTime end = DateTime.Now.AddSeconds(1);
					while (true)
					{
						if (account.Live == null || !account.Live.TryGetValue(uid, out me))
							throw new Exception("The broadcast has ended");
						TimeSpan left = end - DateTime.Now;
						if (me.Frames.Count > 0 || me.Chat.Count > 0 || me.Voice.Count > 0 || left <= TimeSpan.Zero)
							break;
						Monitor.Wait(state, left);
					}
					count = Math.Min(me.Frames.Count, 255);
					MemoryStream ms = new MemoryStream();
					BinaryWriter bw = new BinaryWriter(ms);
					bw.Write((byte)count);
					for (int i = 0; i < count; i++)
					{
						byte[] jpeg = me.Frames.Dequeue();
						bw.Write((short)jpeg.Length);
						bw.Write(jpeg);
					}
					// No images: an empty array, so the viewer polls again at once.
					frame = Take(me, count == 0 ? new byte[0] : ms.ToArray());
					Log(what, "uid=" + uid + " bid=" + bid + " flags=" + p[2] + " -> images " + count + ", chat " + frame.ChatText.Length + ", voice " + frame.VoiceMessageWaiting);
					return frame;
				case Method.BroadcastText:
					account = Get(bid);
					session = Live(account);
					if (!account.AllowText)
						AutoRespond(account, uid);
					else
						foreach (Member member in session.Values)
							member.Chat.Add(Get(uid).Name + ": " + p[2]);
					Log(what, "uid=" + uid + " bid=" + bid + " text=" + p[2] + (account.AllowText ? "" : " -> auto response"));
					return null;
				case Method.SendVoiceMessage:
					account = Get(bid);
					session = Live(account);
					count = 0;
					if (!account.AllowVoice)
						AutoRespond(account, uid);
					else
						foreach (KeyValuePair<long, Member> member in session)
						{
							if ((int)p[3] == -1 ? member.Key != uid : member.Key == (int)p[3])
							{
								member.Value.Voice.Enqueue((byte[])p[2]);
								count++;
							}
						}
					Log(what, "uid=" + uid + " bid=" + bid + " bytes=" + ((byte[])p[2]).Length + " to=" + p[3] + (account.AllowVoice ? " -> " + count + " members" : " -> auto response"));
					return null;
				case Method.GetNextAudioMessage:
					byte[] wav = Get(bid).Live != null && Get(bid).Live.TryGetValue(uid, out me) && me.Voice.Count > 0 ? me.Voice.Dequeue() : new byte[0];
					Log(what, "uid=" + uid + " bid=" + bid + " -> " + wav.Length + " bytes");
					return wav;
				case Method.SetMessageSettings:
					account = Get(uid);
					account.AllowText = (bool)p[1];
					account.AllowVoice = (bool)p[2];
					account.AutoResponse = (string)p[3];
					Log(what, "uid=" + uid + " text=" + p[1] + " voice=" + p[2] + " autoResponse=" + p[3]);
					return null;
				case Method.GetSharedFiles:
					Log(what, "uid=" + uid + " -> " + Get(uid).Files.Count + " files");
					return new ArrayList(Get(uid).Files);
				case Method.ReportAbuse:
					reports.Add(Get(uid).Name + " reports " + Get(bid).Name);
					Log(what, "uid=" + uid + " cam=" + bid + ": " + reports[reports.Count - 1]);
					return null;
				case Method.GetNewestVersion:
					string url = newestVersion != null && new Version(newestVersion) > new Version(name) ? downloadUrl : null;
					Log(what, "version=" + name + " -> " + (url ?? "none"));
					return url;
				case Method.Invite:
					invitations.Add("invitation from " + Get(uid).Name + " to " + p[1] + " by " + ((bool)p[2] ? "SMS" : "email"));
					Log(what, "uid=" + uid + ": " + invitations[invitations.Count - 1]);
					return null;
				default:
					throw new Exception("Unknown method " + (int)m);
			}
		}
	}
}
