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
			public string Name;
			public string Password;
			public bool AllowText = true;
			public bool AllowVoice = true;
			public string AutoResponse = "Sorry, I am not accepting messages at the moment.";
			public long[] Buddies = new long[0];
			public List<SharedFile> Files = new List<SharedFile>();
			/// <summary>
			/// The live broadcast, null when not broadcasting.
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
			{
				p[i] = Serializer.deserialize(ms);
			}
			object result;
			try
			{
				if (serviceID != XCamServiceClient.SERVICE_ID)
				{
					throw new Exception("Unknown service " + serviceID);
				}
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
			{
				throw new Exception("Unknown user " + uid);
			}
			return accounts[(int)uid - 1];
		}

		private List<Account> Existing(long[] uids)
		{
			List<Account> found = new List<Account>();
			foreach (long uid in uids)
			{
				if (uid >= 1 && uid <= accounts.Count)
				{
					found.Add(accounts[(int)uid - 1]);
				}
			}
			return found;
		}

		private static WebCam Cam(Account account)
		{
			return new WebCam { Uid = account.Uid, Name = account.Name, Online = account.Live != null };
		}

		private static Dictionary<long, Member> Live(Account broadcaster)
		{
			if (broadcaster.Live == null)
			{
				throw new Exception(broadcaster.Name + " is not broadcasting");
			}
			return broadcaster.Live;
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
		/// Runs one method under the lock; p holds the parameters in XCamServiceClient's order.
		/// </summary>
		private object Invoke(Method m, object[] p, string host)
		{
			string what = m.ToString();
			switch (m)
			{
				case Method.GetGateway:
					Log(what, "-> " + host);
					return host;
				case Method.Register:
				{
					string name = (string)p[0], password = (string)p[1];
					if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(password))
					{
						throw new Exception("Enter a user name and a password");
					}
					if (accounts.Exists(x => x.Name == name))
					{
						throw new Exception("The user name " + name + " is taken");
					}
					Account account = new Account { Uid = accounts.Count + 1, Name = name, Password = password };
					accounts.Add(account);
					Log(what, "name=" + name + " -> uid " + account.Uid);
					return account.Uid;
				}
				case Method.Login:
				{
					Account account = accounts.Find(x => x.Name == (string)p[0]);
					if (account == null || account.Password != (string)p[1])
					{
						throw new Exception("Wrong user name or password");
					}
					Log(what, "name=" + account.Name + " -> uid " + account.Uid);
					return account.Uid;
				}
				case Method.GetPublicCamStats:
				{
					string[] stats = { accounts.FindAll(x => x.Live != null).Count.ToString(), accounts.Count.ToString() };
					Log(what, "cat=" + p[0] + " -> live " + stats[0] + ", all " + stats[1]);
					return stats;
				}
				case Method.GetPublicCams:
				{
					string filter = (string)p[1];
					ArrayList cams = new ArrayList();
					foreach (Account account in accounts)
					{
						if (filter == null || account.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							cams.Add(Cam(account));
						}
					}
					Log(what, "cat=" + p[0] + " filter=" + filter + " -> " + cams.Count + " cams");
					return cams;
				}
				case Method.GetAvailableBroadcasters:
				{
					long uid = (long)p[0], self = Math.Abs(uid);
					List<Account> buddies = Existing(self >= 1 && self <= accounts.Count ? Get(self).Buddies : new long[0]);
					int live = buddies.FindAll(x => x.Live != null).Count;
					ArrayList result = new ArrayList { live, buddies.Count };
					if (uid >= 0)
					{
						result.AddRange(buddies.ConvertAll(Cam));
					}
					Log(what, "uid=" + uid + " -> live " + live + ", all " + buddies.Count);
					return result;
				}
				case Method.GetWebCams:
				{
					long uid = (long)p[0];
					long[] uids = (long[])p[1] ?? new long[0];
					Get(uid).Buddies = uids;
					ArrayList cams = new ArrayList(Existing(uids).ConvertAll(Cam));
					Log(what, "uid=" + uid + " uids=" + String.Join(",", uids) + " -> " + cams.Count + " cams");
					return cams;
				}
				case Method.StartBroadcast:
				{
					long uid = (long)p[0];
					Get(uid).Live = new Dictionary<long, Member>();
					Get(uid).Live[uid] = new Member();
					Log(what, "uid=" + uid);
					return null;
				}
				case Method.StopBroadcast:
					Get((long)p[0]).Live = null;
					Log(what, "uid=" + p[0]);
					return null;
				case Method.ConnectToBroadcaster:
				{
					long uid = (long)p[0];
					Dictionary<long, Member> session = Live(Get((long)p[1]));
					if (!session.ContainsKey(uid))
					{
						session[uid] = new Member();
					}
					Log(what, "uid=" + uid + " bid=" + p[1] + " -> " + (session.Count - 1) + " viewers");
					return 0;
				}
				case Method.DisconnectFromBroadcaster:
				{
					Account broadcaster = Get((long)p[1]);
					if (broadcaster.Live != null)
					{
						broadcaster.Live.Remove((long)p[0]);
					}
					Log(what, "uid=" + p[0] + " bid=" + p[1]);
					return null;
				}
				case Method.SendFrames:
				{
					long uid = (long)p[0];
					byte[] images = (byte[])p[1];
					Dictionary<long, Member> session = Live(Get(uid));
					BinaryReader br = new BinaryReader(new MemoryStream(images));
					int count = images.Length == 0 ? 0 : br.ReadByte();
					for (int i = 0; i < count; i++)
					{
						byte[] jpeg = br.ReadBytes(br.ReadInt16());
						foreach (KeyValuePair<long, Member> viewer in session)
						{
							if (viewer.Key != uid)
							{
								viewer.Value.Frames.Enqueue(jpeg);
								if (viewer.Value.Frames.Count > MAX_FRAMES)
								{
									viewer.Value.Frames.Dequeue();
								}
							}
						}
					}
					CaptureFrame frame = Take(session[uid], new byte[0]);
					Log(what, "uid=" + uid + " images=" + count + " viewers=" + (session.Count - 1) + " -> chat " + frame.ChatText.Length + ", voice " + frame.VoiceMessageWaiting);
					return frame;
				}
				case Method.GetNextFrame:
				{
					long uid = (long)p[0];
					Account broadcaster = Get((long)p[1]);
					DateTime end = DateTime.Now.AddSeconds(1);
					Member me;
					while (true)
					{
						if (broadcaster.Live == null || !broadcaster.Live.TryGetValue(uid, out me))
						{
							throw new Exception("The broadcast has ended");
						}
						TimeSpan left = end - DateTime.Now;
						if (me.Frames.Count > 0 || me.Chat.Count > 0 || me.Voice.Count > 0 || left <= TimeSpan.Zero)
						{
							break;
						}
						Monitor.Wait(state, left);
					}
					int count = Math.Min(me.Frames.Count, 255);
					MemoryStream ms = new MemoryStream();
					BinaryWriter bw = new BinaryWriter(ms);
					if (count > 0)
					{
						bw.Write((byte)count);
					}
					for (int i = 0; i < count; i++)
					{
						byte[] jpeg = me.Frames.Dequeue();
						bw.Write((short)jpeg.Length);
						bw.Write(jpeg);
					}
					CaptureFrame frame = Take(me, ms.ToArray());
					Log(what, "uid=" + uid + " bid=" + p[1] + " flags=" + p[2] + " -> images " + count + ", chat " + frame.ChatText.Length + ", voice " + frame.VoiceMessageWaiting);
					return frame;
				}
				case Method.BroadcastText:
				{
					Account sender = Get((long)p[0]), broadcaster = Get((long)p[1]);
					Dictionary<long, Member> session = Live(broadcaster);
					Member me;
					if (broadcaster.AllowText)
					{
						foreach (Member member in session.Values)
						{
							member.Chat.Add(sender.Name + ": " + p[2]);
						}
					}
					else if (session.TryGetValue(sender.Uid, out me))
					{
						me.Chat.Add(broadcaster.Name + ": " + broadcaster.AutoResponse);
					}
					Log(what, "uid=" + p[0] + " bid=" + p[1] + " text=" + p[2] + (broadcaster.AllowText ? "" : " -> auto response"));
					return null;
				}
				case Method.SendVoiceMessage:
				{
					long uid = (long)p[0];
					int to = (int)p[3], sent = 0;
					Account broadcaster = Get((long)p[1]);
					Dictionary<long, Member> session = Live(broadcaster);
					Member me;
					if (!broadcaster.AllowVoice)
					{
						if (session.TryGetValue(uid, out me))
						{
							me.Chat.Add(broadcaster.Name + ": " + broadcaster.AutoResponse);
						}
					}
					else
					{
						foreach (KeyValuePair<long, Member> member in session)
						{
							if (to == -1 ? member.Key != uid : member.Key == to)
							{
								member.Value.Voice.Enqueue((byte[])p[2]);
								sent++;
							}
						}
					}
					Log(what, "uid=" + uid + " bid=" + p[1] + " bytes=" + ((byte[])p[2]).Length + " to=" + to + (broadcaster.AllowVoice ? " -> " + sent + " members" : " -> auto response"));
					return null;
				}
				case Method.GetNextAudioMessage:
				{
					Account broadcaster = Get((long)p[1]);
					Member me;
					byte[] wav = broadcaster.Live != null && broadcaster.Live.TryGetValue((long)p[0], out me) && me.Voice.Count > 0 ? me.Voice.Dequeue() : new byte[0];
					Log(what, "uid=" + p[0] + " bid=" + p[1] + " -> " + wav.Length + " bytes");
					return wav;
				}
				case Method.SetMessageSettings:
				{
					Account account = Get((long)p[0]);
					account.AllowText = (bool)p[1];
					account.AllowVoice = (bool)p[2];
					account.AutoResponse = (string)p[3];
					Log(what, "uid=" + p[0] + " text=" + p[1] + " voice=" + p[2] + " autoResponse=" + p[3]);
					return null;
				}
				case Method.GetSharedFiles:
				{
					ArrayList files = new ArrayList(Get((long)p[0]).Files);
					Log(what, "uid=" + p[0] + " -> " + files.Count + " files");
					return files;
				}
				case Method.ReportAbuse:
				{
					string report = Get((long)p[0]).Name + " reports " + Get((long)p[1]).Name;
					reports.Add(report);
					Log(what, "uid=" + p[0] + " cam=" + p[1] + ": " + report);
					return null;
				}
				case Method.GetNewestVersion:
				{
					string url = newestVersion != null && new Version(newestVersion) > new Version((string)p[0]) ? downloadUrl : null;
					Log(what, "version=" + p[0] + " -> " + (url ?? "none"));
					return url;
				}
				case Method.Invite:
				{
					string invitation = "invitation from " + Get((long)p[0]).Name + " to " + p[1] + " by " + ((bool)p[2] ? "SMS" : "email");
					invitations.Add(invitation);
					Log(what, "uid=" + p[0] + ": " + invitation);
					return null;
				}
				default:
					throw new Exception("Unknown method " + (int)m);
			}
		}
	}
}
