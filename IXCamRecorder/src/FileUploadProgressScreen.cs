/*
 * Uploads a chosen file as the raw body of an HTTP POST while showing its progress. The file
 * constructor starts a background thread running DoUpload, which streams the file in 4096-byte
 * chunks and writes the shared fields uploadCount, progressText, uploadException and done. A UI
 * timer polls those fields to update the bar and label, then shows a result message and closes the
 * form once done is set. The Back item sets stop, which the upload loop checks between chunks.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;

namespace IX_Cam_Recorder
{
    public partial class FileUploadProgressScreen : Form
    {
        /// <summary>
        /// Its length is both the request's ContentLength and the divisor of the progress
        /// percentage.
        /// </summary>
        FileInfo selectedFile;
        bool stop;
        /// <summary>
        /// Set last by DoUpload, after the result fields, so the timer reads a final state.
        /// </summary>
        bool done;
        long uploadCount;         
        Exception uploadException;

        public FileUploadProgressScreen()
        {
            InitializeComponent();

            this.Text = TeltaTo.DispatcherState.PRODUCT;
            // The bar starts at x = 4, so subtracting 8 leaves an equal margin on the right.
            progressBar1.Width = this.Width - 8;                           
        }

        public FileUploadProgressScreen(FileInfo selectedFile)
            : this()
        {
            this.selectedFile = selectedFile;
            // Polling starts before the thread, so the first ticks show the initial text.
            this.timer1.Enabled = true;
            Thread thread = new Thread(new ThreadStart(DoUpload));
            thread.Start();
            
        }

        private void cancelMenuItem_Click(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            this.stop = true;
            this.Close();
        }


        string progressText = "Initializing";
       

        private void timer1_Tick(object sender, EventArgs e)
        {
            float count = uploadCount;
            float wholeFile = selectedFile.Length;
            // For example, 2048 of 8192 bytes gives 25; the check below skips any value above the
            // bar's Maximum.
            int percentage = (int)((count / wholeFile) * 100f);
            if (percentage <= progressBar1.Maximum)
            {
                progressBar1.Value = percentage;
                progressLabel.Text = progressText;
            }
            if (done)
            {
                this.timer1.Enabled = false;
                if (uploadException != null)
                {                  
                    MessageBox.Show(uploadException.Message, TeltaTo.DispatcherState.PRODUCT);
                }
                else
                {                  
                    MessageBox.Show("Upload complete", TeltaTo.DispatcherState.PRODUCT);
                }
                this.Close();
            }
        }

        private void DoUpload()
        {
            try
            {
                long stamp = DateTime.Now.Ticks;
                // The tick stamp makes each request address different.
                string address = "http://www.upload-host.example/gps-beta/BroadcastUploadHandler.ashx?buid=" + TeltaTo.DispatcherState.UID + "&t=" + stamp;
                Uri uri = new Uri(address);

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                // HttpWebRequest.Timeout is in milliseconds, so this allows 15 minutes.
                webRequest.Timeout = 900000;

                webRequest.Method = "POST";
                webRequest.ContentLength = selectedFile.Length;
                webRequest.MediaType = "application/octet-stream";

                // The file is closed first, then the request stream, also when a Write fails.
                using (System.IO.Stream stream = webRequest.GetRequestStream())
                using (Stream reader = File.OpenRead(selectedFile.FullName))
                {
                    uploadCount = 0;

                    byte[] buffer = new byte[4096];

                    int bytesRead = reader.Read(buffer, 0, buffer.Length);
                    // Ends at end of file or once Back has set stop.
                    while (bytesRead > 0 && stop == false)
                    {
                        // Counted before the write, so the shown count can run one chunk ahead of
                        // what was sent.
                        this.uploadCount = this.uploadCount + bytesRead;

                        this.progressText = this.uploadCount + " / " + this.selectedFile.Length;


                        stream.Write(buffer, 0, bytesRead);
                        bytesRead = reader.Read(buffer, 0, buffer.Length);
                    }
                    stream.Flush();
                    stream.Close();
                    reader.Close();
                }
                // An error status from the server throws a WebException here.
                webRequest.GetResponse().Close();
                this.progressText = "File uploaded OK";
            }

            catch (WebException)
            {
                // Covers failures to connect or send, and error responses from GetResponse.
                uploadException = new Exception("Internet connect failed");                
            }
            catch
            {
                uploadException = new Exception("Connection failed");
                this.progressText = "Error uploading: ";
            }
            // Reached on success and on any caught error, so the timer always gets to close the
            // form.
            done = true;
        }
    }
}
