using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Fenbelor.Mobile;
using TeltaTo;
using TeltaTo.X_CAM_service;
using XCamService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Live Media's startup and main list against the service stand-in, through ProgressScreen as MainUI runs it.
[Collection("DispatcherState")]
public class StartupTest : IDisposable
{
	private XCamServer server = new XCamServer(null, null);
	private int port;

	public StartupTest()
	{
		port = server.Start(0);
		// What http_proxy does for the programs: www.livemedia.example reaches the stand-in.
		WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Fresh.Folder());
		Fresh.Database();
	}

	public void Dispose()
	{
		server.Stop();
		DispatcherState.connectionURL = String.Empty;
	}

	private static object Run(int mode, params object[] outData)
	{
		DispatcherState.mode = mode;
		DispatcherState.outData = outData;
		Assert.True(ProgressScreen.ShowProgressWithMax(null, 300));
		return DispatcherState.error != null ? DispatcherState.error.Message : DispatcherState.inData[0];
	}

	[Fact]
	public void FirstStartActivatesAndRegistersThenTheNextLogsIn()
	{
		Assert.Null(Run(-1));
		Assert.Equal(DispatcherState.SERVER_URL, DispatcherState.connectionURL);
		DispatcherState.UID = (long)Run(24, "ann", "secret");
		DispatcherState.uname = "ann";
		Database.GetInstance().Password = "secret";
		Database.GetInstance().Save();

		// A restart reads the account back, so login runs instead of activation and Register.
		Fresh.Database();
		Assert.True(Database.GetInstance().IsRegistered());
		Assert.Equal(DispatcherState.SERVER_URL, DispatcherState.connectionURL);
		Assert.Equal("ann", DispatcherState.uname);
		Assert.Null(Run(1));
		Assert.Equal(1, DispatcherState.UID);
		Database.GetInstance().Password = "wrong";
		Assert.Equal("Wrong user name or password", Run(1));
	}

	[Fact]
	public void MainListShowsLiveAndAllCountsAndDataUsage()
	{
		DispatcherState.connectionURL = "127.0.0.1:" + port;
		DispatcherState.UID = (long)Run(24, "ann", "a");
		long bob = (long)Run(24, "bob", "b");
		DispatcherState.service.StartBroadcast(bob);
		Database.GetInstance().AddFavorite(new WebCam { Uid = bob, Name = "old name" });
		Database.GetInstance().AddFavorite(new WebCam { Uid = bob, Name = "again" });

		// The favourites refresh takes the service's names and live state, and tells it the buddies.
		Assert.Null(Run(17));
		WebCam fav = (WebCam)Assert.Single(Database.GetInstance().Favorites);
		Assert.Equal("bob", fav.Name);
		Assert.True(fav.Online);

		MainUI main = new MainUI();
		ListView list = Fresh.Get<ListView>(main, "listView1");
		Assert.Equal("1", list.Items[2].SubItems[1].Text);
		long before = Dispatcher.inData + Dispatcher.outData;
		Fresh.Call(main, "BackgroundTask");
		Assert.True(Dispatcher.inData + Dispatcher.outData > before);
		Fresh.Call(main, "timer1_Tick", null, EventArgs.Empty);
		Assert.Equal("1/2", list.Items[0].SubItems[1].Text);
		Assert.Equal("1/1", list.Items[1].SubItems[1].Text);
		Assert.Equal(DispatcherState.GetDataUsageTotal(), list.Items[5].SubItems[1].Text);
		main.Dispose();
	}

	[Fact]
	public void TextTurnedOffAndSentAsMainUIDoesGetsTheAutoResponse()
	{
		DispatcherState.connectionURL = "127.0.0.1:" + port;
		XCamServiceClient service = DispatcherState.service;
		long ann = service.Register("ann", "a");
		long bob = DispatcherState.UID = (long)Run(24, "bob", "b");
		Database.GetInstance().AllowText = false;
		Database.GetInstance().AutoResponse = "Busy";
		// What MainUI runs when the broadcaster's settings view comes back Dirty.
		Assert.Null(Run(7));
		service.StartBroadcast(bob);
		service.ConnectToBroadcaster(ann, bob);
		service.BroadcastText(ann, bob, "hi");
		Assert.Equal(new[] { "bob: Busy" }, service.GetNextFrame(ann, bob, 5).ChatText);
		Assert.Empty(service.SendFrames(bob, new byte[] { 0 }).ChatText);
	}

	[Fact]
	public void CancelReturnsFalseAndDropsTheLateResult()
	{
		// A gateway that takes the call and never answers.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		DispatcherState.connectionURL = "127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
		DispatcherState.inData = new object[] { "earlier" };
		DispatcherState.mode = 18;
		DispatcherState.outData = new object[] { 0, null };
		Timer cancel = new Timer { Interval = 500, Enabled = true };
		cancel.Tick += delegate
		{
			cancel.Enabled = false;
			Fresh.Call(Application.OpenForms[0], "cancelMenuItem_Click", null, EventArgs.Empty);
		};
		Assert.False(ProgressScreen.ShowProgress(null));
		cancel.Dispose();
		silent.Stop();
		Assert.Equal("earlier", DispatcherState.inData[0]);
	}
}

/// <summary>
/// Test helpers: a fresh settings store and access to the forms' private members.
/// </summary>
public static class Fresh
{
	public static string Folder()
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Forgets the loaded settings, as a restart of the program does.
	/// </summary>
	public static void Database()
	{
		typeof(TeltaTo.Database).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		DispatcherState.UID = 0;
		DispatcherState.uname = null;
		DispatcherState.connectionURL = String.Empty;
		TeltaTo.Database.GetInstance();
	}

	/// <summary>
	/// Runs the action; a timer gives each message box it shows the answer. Returns their number.
	/// </summary>
	public static int Boxes(DialogResult answer, Action action)
	{
		int boxes = 0;
		Timer timer = new Timer();
		timer.Interval = 200;
		timer.Tick += delegate
		{
			foreach (Form f in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
			{
				if (f.GetType().Assembly == typeof(Form).Assembly)
				{
					boxes++;
					f.DialogResult = answer;
				}
			}
		};
		timer.Start();
		try
		{
			action();
		}
		finally
		{
			timer.Dispose();
		}
		return boxes;
	}

	public static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	public static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
	}
}
