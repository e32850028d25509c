// Stand-in for the webcam service's server: the gateway that Live Media and IX Cam Recorder call through
// Fenbelor.Mobile.Dispatcher (XCamServiceClient), and the upload handler the recorder posts .ixm files to.
// Usage: mono XCamService.exe PORT [NEWEST_VERSION DOWNLOAD_URL]
// The programs reach it through http_proxy=http://127.0.0.1:PORT, so it answers whatever the Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace XCamService
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length != 1 && args.Length != 3)
			{
				Console.WriteLine("Usage: mono XCamService.exe PORT [NEWEST_VERSION DOWNLOAD_URL]");
				return;
			}
			XCamServer server = new XCamServer(args.Length == 3 ? args[1] : null, args.Length == 3 ? args[2] : null);
			Console.WriteLine("XCamService listening on 127.0.0.1:" + server.Start(int.Parse(args[0])));
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// The HTTP side: one thread and one request per connection.
	/// </summary>
	public partial class XCamServer
	{
		private static readonly Regex uploadPath = new Regex(@"^/gps-beta/BroadcastUploadHandler\.ashx\?buid=(\d+)&t=(\d+)$");
		private TcpListener listener;

		/// <summary>
		/// Listens on 127.0.0.1:port (0 = a free port) and returns the port.
		/// </summary>
		public int Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread thread = new Thread(AcceptLoop);
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void AcceptLoop()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					Thread thread = new Thread(delegate() { Handle(client); });
					thread.IsBackground = true;
					thread.Start();
				}
			}
			catch (Exception)
			{
				// Stop closed the listener.
			}
		}

		private void Handle(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				// Through a proxy the target is an absolute URI: "POST http://host:80/ HTTP/1.1".
				string target = ReadLine(stream).Split(' ')[1];
				Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
				{
					int colon = line.IndexOf(':');
					headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}
				string value;
				if (headers.TryGetValue("Expect", out value) && value.ToLower() == "100-continue")
					Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
				for (int read = 0; read < body.Length; )
				{
					int count = stream.Read(body, read, body.Length - read);
					if (count == 0)
						throw new IOException("The request body ended early");
					read += count;
				}
				if (target.StartsWith("http://"))
					target = new Uri(target).PathAndQuery;
				string host = headers.TryGetValue("Host", out value) ? value : "";
				string status = "200 OK";
				byte[] answer = new byte[0];
				Match upload = uploadPath.Match(target);
				try
				{
					if (target == "/")
						answer = Call(body, host.Contains(":") ? host : host + ":80");
					else if (upload.Success)
						Upload(long.Parse(upload.Groups[1].Value), upload.Groups[2].Value + ".ixm", body);
					else
						status = "404 Not Found";
				}
				catch (Exception e)
				{
					status = "500 Internal Server Error";
					Log(target, "failed: " + e.Message);
				}
				Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(answer, 0, answer.Length);
			}
			catch (Exception e)
			{
				Log("Connection", "failed: " + e.Message);
			}
			client.Close();
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
			{
				if (b < 0)
					throw new IOException("The connection closed");
				if (b != '\r')
					line.Append((char)b);
			}
			return line.ToString();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Stores an upload as a shared file of user uid; its MD5 shows that the stand-in holds the same bytes.
		/// </summary>
		private void Upload(long uid, string name, byte[] body)
		{
			lock (state)
			{
				Account account = Get(uid);
				account.Files.RemoveAll(x => x.Name == name);
				account.Files.Add(new TeltaTo.X_CAM_service.SharedFile { Name = name, Size = body.Length });
			}
			string md5 = BitConverter.ToString(MD5.Create().ComputeHash(body)).Replace("-", "").ToLower();
			Log("Upload", "uid=" + uid + " file=" + name + " bytes=" + body.Length + " md5=" + md5);
		}

		private static void Log(string what, string text)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + what + " " + text);
		}
	}
}
