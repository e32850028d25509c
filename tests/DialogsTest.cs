/*
 * Drives the Register and InviteSMSForm dialogs against an XCamServer running in the same process.
 * The constructor points DispatcherState.connectionURL at that server and sends the saved settings
 * to a temporary folder, and Dispose puts back the URL, uid, user name and XDG_CONFIG_HOME. Fill
 * and Click reach the dialogs' private text boxes and soft-key handlers through reflection. The
 * xUnit collection keeps these tests from running in parallel with others in it, since they all
 * change the static DispatcherState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Fenbelor.Mobile;
using TeltaTo;
using XCamService;
using Xunit;

// Clicks the dialogs' soft keys (through reflection) against the service stand-in, started in-process.
[Collection("DispatcherState")]
public class DialogsTest : IDisposable
{
	private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
	/// <summary>
	/// With a null newest version, GetNewestVersion on this server never offers an update.
	/// </summary>
	private XCamServer server = new XCamServer(null, null);
	/// <summary>
	/// Field initializers run before the constructor body, so these hold the values from before the
	/// test changes them.
	/// </summary>
	private long savedUID = DispatcherState.UID;
	private string savedName = DispatcherState.uname, savedURL, savedConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

	public DialogsTest()
	{
		// Register saves the account under ApplicationData: a temporary folder here.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Fresh.Folder());
		Database.GetInstance();
		savedURL = DispatcherState.connectionURL;
		// Port 0 lets the server pick a free port, and Start returns that port for the URL.
		DispatcherState.connectionURL = "127.0.0.1:" + server.Start(0);
	}

	public void Dispose()
	{
		server.Stop();
		DispatcherState.connectionURL = savedURL;
		DispatcherState.UID = savedUID;
		DispatcherState.uname = savedName;
		// Without MONO_IOMAP the backslashes make both names plain entries of the temporary folder.
		if (Directory.Exists(Database.FolderPath))
		{
			File.Delete(Database.FolderPath + "\\settings.dat");
			Directory.Delete(Database.FolderPath, true);
		}
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfig);
	}

	/// <summary>
	/// GetField with NonPublic and Instance finds only private fields declared on the given type
	/// itself, so callers pass the declaring class (InviteContactForm for the SMS form).
	/// </summary>
	private static void Fill(Form form, Type type, string field, string text)
	{
		((TextBox)type.GetField(field, PRIVATE).GetValue(form)).Text = text;
	}

	/// <summary>
	/// Runs a soft key's handler; the message boxes it shows are answered OK. Returns their number.
	/// </summary>
	private static int Click(Form form, Type type, string handler)
	{
		// Each handler has the (sender, EventArgs) shape, so it is given null and EventArgs.Empty.
		return Fresh.Boxes(DialogResult.OK, delegate { type.GetMethod(handler, PRIVATE).Invoke(form, new object[] { null, EventArgs.Empty }); });
	}

	[Fact]
	public void RegisterStoresTheAccountAndAnInvitationReachesTheService()
	{
		Register reg = new Register();
		Fill(reg, typeof(Register), "nameTB", "ann");
		// The first click has no password, so it must show one box and leave outData as it was.
		long sent = Dispatcher.outData;
		Assert.Equal(1, Click(reg, typeof(Register), "registerMenuItem_Click"));
		Assert.Equal(sent, Dispatcher.outData);
		Assert.False(reg.Ok);

		Fill(reg, typeof(Register), "passwordTB", "pw");
		Assert.Equal(0, Click(reg, typeof(Register), "registerMenuItem_Click"));
		Assert.True(reg.Ok);
		// The fresh server has no accounts, so "ann" gets uid 1 (the account count plus one).
		Assert.Equal(new object[] { 1L, "ann", "pw" }, new object[] { DispatcherState.UID, DispatcherState.uname, Database.GetInstance().Password });

		InviteSMSForm invite = new InviteSMSForm();
		Fill(invite, typeof(InviteContactForm), "contactTB", "555 0100");
		Assert.Equal(1, Click(invite, typeof(InviteContactForm), "sendMenuItem_Click"));
		Assert.Null(DispatcherState.error);
		List<string> invitations = (List<string>)typeof(XCamServer).GetField("invitations", PRIVATE).GetValue(server);
		Assert.Equal("invitation from ann to 555 0100 by SMS", Assert.Single(invitations));
	}

	[Fact]
	public void ATakenNameIsRefusedAndTheDialogStays()
	{
		// Registering "bob" first, straight through the service, makes the dialog's request fail
		// with the server's taken-name message.
		DispatcherState.service.Register("bob", "pw");
		Register reg = new Register();
		Fill(reg, typeof(Register), "nameTB", "bob");
		Fill(reg, typeof(Register), "passwordTB", "other");
		Assert.Equal(1, Click(reg, typeof(Register), "registerMenuItem_Click"));
		Assert.Equal("The user name bob is taken", DispatcherState.error.Message);
		Assert.False(reg.Ok);
	}
}
