/*
 * Confirmation dialog for reporting the webcam whose viewer opened it. The explanatory text comes
 * from the form's resources. Send asks a Yes/No question naming the webcam. On Yes, the request
 * goes through the shared DispatcherState fields to ProgressScreen.ShowProgress, any error is
 * shown, and Reported is set. The caller reads Reported after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace TeltaTo
{
    public class ReportAbuseDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem cancelMenuItem;
        private MenuItem sendMenuItem;
        private Label label1;

        private X_CAM_service.WebCam webcam;
        /// <summary>
        /// Stays false when the user cancels or answers No; it is set on every Yes answer, after
        /// any error message has been shown.
        /// </summary>
        public bool Reported;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportAbuseDialog));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.cancelMenuItem = new System.Windows.Forms.MenuItem();
            this.sendMenuItem = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.cancelMenuItem);
            this.mainMenu1.MenuItems.Add(this.sendMenuItem);
            // 
            // cancelMenuItem
            // 
            this.cancelMenuItem.Text = "Cancel";
            this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
            // 
            // sendMenuItem
            // 
            this.sendMenuItem.Text = "Send";
            this.sendMenuItem.Click += new System.EventHandler(this.sendMenuItem_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(169, 169);
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // ReportAbuseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "ReportAbuseDialog";
            this.Text = "Report Abuse";
            this.ResumeLayout(false);

        }

        #endregion
        
        public ReportAbuseDialog(X_CAM_service.WebCam webcam)
        {
            InitializeComponent();
            this.webcam = webcam;
            // Widens the label to the form's width less 8 pixels so the resource text wraps on
            // screen.
            label1.Width = this.Width - 8;
        }

        private void cancelMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void sendMenuItem_Click(object sender, EventArgs e)
        {
            String text = "Send abuse report about \r\n" + webcam.Name + " to Live Media admin";
            String title = "Abuse report";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result = MessageBox.Show(text, title, buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (result == DialogResult.Yes)
            {
                // The request is placed in DispatcherState.mode and outData before ShowProgress
                // runs with this form as owner, and failure is read back from
                // DispatcherState.error afterwards.
                DispatcherState.mode = 19;
                DispatcherState.outData = new object[] { webcam};
                ProgressScreen.ShowProgress(this);
                if (DispatcherState.error != null)
                {
                    MessageBox.Show(DispatcherState.error.Message);
                }
                Reported = true;
            }

            // Reached on both answers, so No also ends the dialog, with Reported left false.
            Close();
        }
    }
}
