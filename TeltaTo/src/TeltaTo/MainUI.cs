/*
 * Main window of the app. It shows a splash image, then after four seconds connects or registers
 * and reveals a six-row option list. Server work follows one pattern: set DispatcherState.mode
 * (and sometimes outData), run ProgressScreen, treat a false return as cancelled, check
 * DispatcherState.error, then read DispatcherState.inData. A background thread polls cam counts;
 * it only writes the count arrays and dirty flags, and a one-second timer copies them into the
 * list on the UI thread. Activating a row opens the matching dialog, and a cam list is refetched
 * only when a poll has marked it dirty.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using TeltaTo;
using Fenbelor.mobile;
using Microsoft.WindowsMobile.Status;
using System.Drawing.Imaging;
using Microsoft.Win32;
using TeltaTo.Properties;

using TeltaTo.X_CAM_service;

namespace TeltaTo {
  public class MainUI : Form {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.MenuItem exitMenuItem;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.ListView listView1;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.MenuItem helpMenuItem;
    private System.Windows.Forms.MenuItem aboutMenuItem;
    private System.Windows.Forms.MenuItem inviteMenuItem;
    private System.Windows.Forms.MenuItem inviteByEmailMenuItem;
    private System.Windows.Forms.MenuItem inviteBySmsMenuItem;
    private System.Windows.Forms.Timer splashTimer;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.MenuItem liveUpdateMenuItem;

    /// <summary>
    /// Written by the background thread and reported by the next timer tick, which then clears it.
    /// </summary>
    private Exception backgroundEx;
    /// <summary>
    /// Non-null while a poll runs. BackgroundTask resets it at its end, and timer1_Tick starts a
    /// poll only when it is null.
    /// </summary>
    private Thread backgroundThread;
    private ArrayList publicCams;
    private ArrayList buddyCams;
    /// <summary>
    /// Set by a poll when a count pair changes. ShowPublicCams and ShowBuddyCams then refetch the
    /// full list instead of reusing the cached one.
    /// </summary>
    private bool dirtyPublic;
    private bool dirtyBuddies;
    /// <summary>
    /// Tells the next tick to rewrite the count text of rows 0 and 1.
    /// </summary>
    private bool refreshRequired;
    private int timerCounter;

    /// <summary>
    /// Each pair is shown as first/second, e.g. "12" and "40" become "12/40". Both pairs start as
    /// empty strings, so the first poll that returns non-empty values always counts as a change and
    /// marks the list dirty.
    /// </summary>
    private string[] publicCamCount = { "", "" };
    private string[] buddyCamCount = { "", "" };
    private bool cameraEnabled;
    /// <summary>
    /// True while the form is inactive or a row's dialog is open. It blocks new polls and hides
    /// background error boxes.
    /// </summary>
    private bool paused;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainUI));
      System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem();
      System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem();
      System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem();
      System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem();
      System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem();
      System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.exitMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.helpMenuItem = new System.Windows.Forms.MenuItem();
      this.inviteMenuItem = new System.Windows.Forms.MenuItem();
      this.inviteByEmailMenuItem = new System.Windows.Forms.MenuItem();
      this.inviteBySmsMenuItem = new System.Windows.Forms.MenuItem();
      this.aboutMenuItem = new System.Windows.Forms.MenuItem();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.imageList1 = new System.Windows.Forms.ImageList();
      this.listView1 = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.timer1 = new System.Windows.Forms.Timer();
      this.splashTimer = new System.Windows.Forms.Timer();
      this.liveUpdateMenuItem = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.exitMenuItem);
      this.mainMenu1.MenuItems.Add(this.menuItem1);
      // 
      // exitMenuItem
      // 
      this.exitMenuItem.Text = "Exit";
      this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.MenuItems.Add(this.helpMenuItem);
      this.menuItem1.MenuItems.Add(this.inviteMenuItem);
      this.menuItem1.MenuItems.Add(this.liveUpdateMenuItem);
      this.menuItem1.MenuItems.Add(this.aboutMenuItem);
      this.menuItem1.Text = "Menu";
      // 
      // helpMenuItem
      // 
      this.helpMenuItem.Text = "Help";
      this.helpMenuItem.Click += new System.EventHandler(this.helpMenuItem_Click);
      // 
      // inviteMenuItem
      // 
      this.inviteMenuItem.MenuItems.Add(this.inviteByEmailMenuItem);
      this.inviteMenuItem.MenuItems.Add(this.inviteBySmsMenuItem);
      this.inviteMenuItem.Text = "Tell a friend";
      this.inviteMenuItem.Click += new System.EventHandler(this.inviteMenuItem_Click);
      // 
      // inviteByEmailMenuItem
      // 
      this.inviteByEmailMenuItem.Text = "via email";
      this.inviteByEmailMenuItem.Click += new System.EventHandler(this.inviteByEmailMenuItem_Click);
      // 
      // inviteBySmsMenuItem
      // 
      this.inviteBySmsMenuItem.Text = "via SMS";
      this.inviteBySmsMenuItem.Click += new System.EventHandler(this.inviteBySmsMenuItem_Click);
      // 
      // aboutMenuItem
      // 
      this.aboutMenuItem.Text = "About";
      this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
      // 
      // pictureBox1
      // 
      this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureBox1.Location = new System.Drawing.Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(176, 220);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      // 
      // imageList1
      // 
      this.imageList1.ImageSize = new System.Drawing.Size(24, 24);
      this.imageList1.Images.Clear();
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
      this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
      // 
      // listView1
      // 
      this.listView1.Columns.Add(this.columnHeader1);
      this.listView1.Columns.Add(this.columnHeader2);
      this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listView1.FullRowSelect = true;
      listViewItem1.ImageIndex = 0;
      listViewItem1.Text = "Public";
      listViewItem1.SubItems.Add("loading...");
      listViewItem2.ImageIndex = 1;
      listViewItem2.Text = "Buddy cams";
      listViewItem2.SubItems.Add("loading...");
      listViewItem3.ImageIndex = 5;
      listViewItem3.Text = "Favorites";
      listViewItem3.SubItems.Add("0");
      listViewItem4.ImageIndex = 3;
      listViewItem4.Text = "Broadcast";
      listViewItem4.SubItems.Add("");
      listViewItem5.ImageIndex = 2;
      listViewItem5.Text = "My Account";
      listViewItem5.SubItems.Add("");
      listViewItem6.ImageIndex = 4;
      listViewItem6.Text = "Data usage";
      listViewItem6.SubItems.Add("");
      this.listView1.Items.Add(listViewItem1);
      this.listView1.Items.Add(listViewItem2);
      this.listView1.Items.Add(listViewItem3);
      this.listView1.Items.Add(listViewItem4);
      this.listView1.Items.Add(listViewItem5);
      this.listView1.Items.Add(listViewItem6);
      this.listView1.LargeImageList = this.imageList1;
      this.listView1.Location = new System.Drawing.Point(0, 0);
      this.listView1.Name = "listView1";
      this.listView1.Size = new System.Drawing.Size(176, 220);
      this.listView1.SmallImageList = this.imageList1;
      this.listView1.TabIndex = 0;
      this.listView1.View = System.Windows.Forms.View.Details;
      this.listView1.Visible = false;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Options";
      this.columnHeader1.Width = 107;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "Information";
      this.columnHeader2.Width = 76;
      // 
      // timer1
      // 
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // splashTimer
      // 
      this.splashTimer.Interval = 4000;
      this.splashTimer.Tick += new System.EventHandler(this.splashTimer_Tick);
      // 
      // liveUpdateMenuItem
      // 
      this.liveUpdateMenuItem.Text = "Check for updates";
      this.liveUpdateMenuItem.Click += new System.EventHandler(this.liveUpdateMenuItem_Click);
      // 
      // MainUI
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(176, 220);
      this.Controls.Add(this.listView1);
      this.Controls.Add(this.pictureBox1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.Name = "MainUI";
      this.Text = "Live-Cam";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainUI_KeyDown);
      this.ResumeLayout(false);

    }
    #endregion

    public MainUI() {
      InitializeComponent();
      // The menu stays detached during the splash; splashTimer_Tick attaches mainMenu1 once
      // startup succeeds.
      Menu = null;
      WindowState = FormWindowState.Maximized;
      pictureBox1.Image = Resources.teltato_splash;
      this.Text = DispatcherState.PRODUCT;
      // Splits the form width minus 8 between the two columns, e.g. a width of 240 gives (240 - 8)
      // / 2 = 116 each.
      listView1.Columns[0].Width = (Width - 8) / 2;
      listView1.Columns[1].Width = (Width - 8) / 2;
      cameraEnabled = SystemState.GetValue(SystemProperty.CameraPresent) != null;
      int favCount = Database.GetInstance().Favorites.Count;
      listView1.Items[2].SubItems[1].Text = "" + favCount;
      // Image 6 marks an empty favorites list; HandleMenuEvent switches between 6 and 5 the same
      // way.
      if (favCount == 0) {
        listView1.Items[2].ImageIndex = 6;
      }
      listView1.Items[3].SubItems[1].Text = cameraEnabled ? "Available" : "Unavailable";
      if (!cameraEnabled) {
        listView1.Items[3].ImageIndex = 7;
      }
      listView1.Items[4].SubItems[1].Text = DispatcherState.uname;

      // The instance is not stored, but the list view's event delegates keep it alive.
      new StylusEventHandler(listView1, new StylusEventHandler.HandleEvent(HandleMenuEvent));

      splashTimer.Enabled = true;
    }

    protected override void OnDeactivate(EventArgs e) {
      base.OnDeactivate(e);
      paused = true;
    }

    protected override void OnActivated(EventArgs e) {
      base.OnActivated(e);
      paused = false;
    }

    private void exitMenuItem_Click(object sender, System.EventArgs e) {
      timer1.Enabled = false;
      try {
        this.Hide();
        GPSHelper.Dispose();
      } catch {
      }
      if (backgroundThread != null) {
        try {
          backgroundThread.Abort();
        } catch {
        }
      }
      Close();
    }

    /// <summary>
    /// Runs on the UI thread, so it is where poll results and errors reach the list.
    /// </summary>
    private void timer1_Tick(object sender, System.EventArgs e) {
      if (backgroundEx != null) {
        string msg = backgroundEx.Message;
        backgroundEx = null;
        // A background error stops the timer for good, which ends count refreshes and further
        // polls. If the form is inactive, the message is dropped rather than shown later.
        timer1.Enabled = false;
        if (!paused) {
          MessageBox.Show(msg, DispatcherState.PRODUCT);
        }
        return;
      }
      if (refreshRequired) {
        refreshRequired = false;
        listView1.Items[0].SubItems[1].Text = publicCamCount[0] + "/" + publicCamCount[1];
        listView1.Items[1].SubItems[1].Text = buddyCamCount[0] + "/" + buddyCamCount[1];
      }
      // Tested before the increment, so data usage refreshes on counter values 0, 10, 20 and so
      // on.
      if (timerCounter % 10 == 0) {
        listView1.Items[5].SubItems[1].Text = DispatcherState.GetDataUsageTotal();
      }
      timerCounter++;

      // Checked after the increment, so with the 1 second interval a poll starts at ticks 30, 60
      // and so on.
      // A poll that is still running is not joined by a second one.
      if (timerCounter % 30 == 0 && !paused && backgroundThread == null) {
        backgroundThread = new Thread(new ThreadStart(BackgroundTask));
        backgroundThread.IsBackground = true;
        backgroundThread.Start();
      }
    }

    /// <summary>
    /// Runs on a worker thread and touches no controls. The count arrays are replaced, not modified
    /// in place, and the timer reads them on its next tick.
    /// </summary>
    private void BackgroundTask() {
      try {
        XCamServiceClient service = DispatcherState.service;
        // public
        string[] tmp = service.GetPublicCamStats(0);
        // String != compares values, so only a real change in either number marks the public list
        // dirty.
        if (tmp[0] != publicCamCount[0] ||
          tmp[1] != publicCamCount[1]) {
          dirtyPublic = true;
          refreshRequired = true;
        }
        publicCamCount = tmp;
        long myUID = DispatcherState.UID * -1;
        ArrayList cams = service.GetAvailableBroadcasters(myUID, false);
        // The first two elements of the returned list are used as the buddy count pair.
        tmp = new string[] { cams[0].ToString(), cams[1].ToString() };
        if (tmp[0] != buddyCamCount[0] ||
          tmp[1] != buddyCamCount[1]) {
          dirtyBuddies = true;
          refreshRequired = true;
        }
        buddyCamCount = tmp;
      } catch (Exception e) {
        // Kept for timer1_Tick to show. The bare catch below also covers throws that are not
        // Exception objects.
        backgroundEx = e;
      } catch {
      }
      // Cleared whether the poll succeeded or failed, so the next 30-tick poll can start.
      backgroundThread = null;
    }

    /// <summary>
    /// KeyPreview is on, so the form gets Enter first. This is the keyboard path to
    /// HandleMenuEvent, and it needs a selected row.
    /// </summary>
    private void MainUI_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Return) {
        if (listView1.SelectedIndices.Count == 0) {
          return;
        }
        HandleMenuEvent();
      }
    }

    /// <summary>
    /// Callers ensure at least one row is selected. Rows 4 and 5 have no case, so activating them
    /// only refreshes the favorites row.
    /// </summary>
    private void HandleMenuEvent() {
      int index = listView1.SelectedIndices[0];
      // Holds off polling while the chosen dialog is open.
      paused = true;
      int favCount = Database.GetInstance().Favorites.Count;
      switch (index) {
        case 0:
          // Opens only once a poll has filled in a non-zero count, so tapping the row before the
          // first poll completes does nothing.
          if (publicCamCount[0] != "0" &&
            !String.IsNullOrEmpty(publicCamCount[0])) {
            ShowPublicCams(0, null);
          }
          break;
        case 1:
          ShowBuddyCams();
          break;
        case 2:
          if (favCount > 0) {
            ShowFavorites();
          }
          break;
        case 3:
          ShowBroadcaster();
          break;
      }
      paused = false;
      // Recounted afterwards because the dialogs can add or remove favorites.
      favCount = Database.GetInstance().Favorites.Count;
      listView1.Items[2].SubItems[1].Text = "" + favCount;
      if (favCount == 0) {
        listView1.Items[2].ImageIndex = 6;
      } else {
        listView1.Items[2].ImageIndex = 5;
      }
    }

    /// <summary>
    /// Mode 18 sends catID and filter as outData. Case 0 runs only after a poll has set a non-empty
    /// count, which also set dirtyPublic, so publicCams is fetched before its first use.
    /// </summary>
    private void ShowPublicCams(int catID, string filter) {
      if (dirtyPublic) {
        DispatcherState.mode = 18;
        DispatcherState.outData = new object[] { catID, filter };
        // On cancel or error the list stays dirty, so the next open retries the fetch.
        if (!ProgressScreen.ShowProgress(this)) {
          return;
        }
        if (DispatcherState.error != null) {
          MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
          return;
        }
        publicCams = (ArrayList)DispatcherState.inData[0];
        dirtyPublic = false;
      }
      IXCamList w = new IXCamList(publicCams, true, false);
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    /// <summary>
    /// Mode 17 runs on every open. The dialog then gets a copy of the local Database favorites, not
    /// the server reply.
    /// </summary>
    private void ShowFavorites() {
      DispatcherState.mode = 17;
      if (!ProgressScreen.ShowProgress(this)) {
        return;
      }
      if (DispatcherState.error != null) {
        MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
        return;
      }
      ArrayList favs = new ArrayList();
      favs.AddRange(Database.GetInstance().Favorites);
      IXCamList w = new IXCamList(favs, false, true);
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    private void ShowBuddyCams() {
      // The null check covers the first open, since dirtyBuddies starts false.
      if (dirtyBuddies || buddyCams == null) {
        DispatcherState.mode = 2;
        if (!ProgressScreen.ShowProgress(this)) {
          return;
        }
        if (DispatcherState.error != null) {
          MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
          return;
        }
        buddyCams = (ArrayList)DispatcherState.inData[0];
        dirtyBuddies = false;
      }
      IXCamList w = new IXCamList(buddyCams, false, false);
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    private void ShowBroadcaster() {
      if (!cameraEnabled) {
        MessageBox.Show("Sorry, your phone does not support this functionality", DispatcherState.PRODUCT);
        return;
      }
      BroadcasterSettingsView w = new BroadcasterSettingsView();
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
      // Only changed settings are saved locally and then sent with mode 7.
      if (w.Dirty) {
        Database.GetInstance().Save();
        DispatcherState.mode = 7;
        if (!ProgressScreen.ShowProgress(this)) {
          return;
        }
        if (DispatcherState.error != null) {
          MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
          return;
        }
      }
    }

    private void helpMenuItem_Click(object sender, System.EventArgs e) {
      HelpView w = new HelpView();
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    private void aboutMenuItem_Click(object sender, System.EventArgs e) {
      TeltaTo.AboutBox.ShowAbout(this);
    }

    private void inviteMenuItem_Click(object sender, System.EventArgs e) {
    }

    private void inviteByEmailMenuItem_Click(object sender, System.EventArgs e) {
      InviteContactForm w = new InviteContactForm();
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    private void inviteBySmsMenuItem_Click(object sender, System.EventArgs e) {
      InviteSMSForm w = new InviteSMSForm();
      w.Owner = this;
      w.ShowDialog();
      w.Dispose();
    }

    /// <summary>
    /// One-shot: it disables itself first, so startup runs once.
    /// </summary>
    private void splashTimer_Tick(object sender, System.EventArgs e) {
      splashTimer.Enabled = false;
      Database db = Database.GetInstance();
      // With no connection URL yet, mode -1 runs first with a progress maximum of 300. A cancel or
      // error there exits the app.
      if (DispatcherState.connectionURL == String.Empty) {
        DispatcherState.mode = -1;
        if (!ProgressScreen.ShowProgressWithMax(this, 300)) {
          MessageBox.Show("Operation cancelled,Application will close", DispatcherState.PRODUCT);
          Application.Exit();
          return;
        }
        if (DispatcherState.error != null) {
          MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
          Application.Exit();
          return;
        }
      }

      // Unregistered users must finish registration or the app exits. Registered users log in with
      // mode 1, where a cancel or error also exits.
      if (!db.IsRegistered()) {
        Register reg = new Register();
        reg.Owner = this;
        reg.ShowDialog();
        bool ok = reg.Ok;
        reg.Dispose();
        if (!ok) {
          Application.Exit();
          return;
        }
        // The constructor filled this row before registration set the user name.
        listView1.Items[4].SubItems[1].Text = DispatcherState.uname;
      } else {
        DispatcherState.mode = 1;
        if (!ProgressScreen.ShowProgress(this)) {
          MessageBox.Show("Operation cancelled, Application will close", DispatcherState.PRODUCT);
          Application.Exit();
          return;
        }
        if (DispatcherState.error != null) {
          MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
          Application.Exit();
          return;
        }
      }
      // Runs only after a successful connect, so polling and the visible list start together.
      timer1.Enabled = true;
      this.Controls.Remove(pictureBox1);
      WindowState = FormWindowState.Normal;
      listView1.Visible = true;
      listView1.Focus();
      Menu = this.mainMenu1;
      // Polls at once instead of waiting 30 ticks for the first counts; exit aborts it like the others.
      backgroundThread = new Thread(new ThreadStart(BackgroundTask));
      backgroundThread.IsBackground = true;
      backgroundThread.Start();
    }

    private void liveUpdateMenuItem_Click(object sender, EventArgs e) {
      // Mode 23 leaves the download address in inData[0]; null means no update is available.
      DispatcherState.mode = 23;
      if (!ProgressScreen.ShowProgress(this)) {
        return;
      }
      if (DispatcherState.error != null) {
        MessageBox.Show(DispatcherState.error.Message, DispatcherState.PRODUCT);
        return;
      }
      string url = (string)DispatcherState.inData[0];
      if (url != null) {
        string msg = "A newer version of Live Media is available. Do you want to download it now";
        string strTitle = "Live Update";
        MessageBoxButtons btnMessageBox = MessageBoxButtons.YesNo;
        DialogResult result = MessageBox.Show(msg, strTitle, btnMessageBox, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

        // On Yes the address opens in iexplore.exe and the app exits 2000 ms later. If the launch
        // throws, the app stays open and shows the address instead.
        if (result == DialogResult.Yes) {
          ProcessStartInfo psi = new ProcessStartInfo();
          psi.FileName = "iexplore.exe";
          psi.Arguments = url;
          psi.UseShellExecute = true;
          try {
            Process.Start(psi);
            Thread.Sleep(2000);
            Application.Exit();
          } catch (Exception) {
            MessageBox.Show("Sorry, unable to start IE, please donwload manually from\r\n" + url, DispatcherState.PRODUCT);
          }
        }
      }
      else {
        MessageBox.Show("No updates available\r\nYou are running the latest version", DispatcherState.PRODUCT);
      }
    }

  }
}
