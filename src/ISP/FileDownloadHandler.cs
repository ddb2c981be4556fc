/*
 * Downloads one URL to a local file and blocks the caller until the transfer ends, so WebClient's
 * asynchronous download becomes a synchronous bool result. StartDownload prepares the target
 * folder, starts the async download and waits on a ManualResetEvent. The WebClient completion
 * handler records success in a field, re-raises the event to subscribers, then signals the wait so
 * StartDownload can return. Progress events are passed on unchanged through this class's own
 * event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace ISP
{
    class FileDownloadHandler
    {
        private readonly string url;
        private readonly string filePath;
        /// <summary>
        /// Written by the completion handler and read by StartDownload only after completed has
        /// been set.
        /// </summary>
        private bool result;
        /// <summary>
        /// Starts unsignalled; the completion handler sets it, which releases the wait in
        /// StartDownload.
        /// </summary>
        private readonly ManualResetEvent completed = new ManualResetEvent(false);

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        /// <summary>
        /// For either argument, null and empty strings both throw ArgumentNullException.
        /// </summary>
        public FileDownloadHandler(string url, string fullPathWhereToSave)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");
            if (string.IsNullOrEmpty(fullPathWhereToSave))
                throw new ArgumentNullException("fullPathWhereToSave");

            this.url = url;
            this.filePath = fullPathWhereToSave;
        }

        public bool StartDownload()
        {
            try
            {
                // GetDirectoryName takes the folder part, e.g. C:\dl\fw.bin gives C:\dl;
                // CreateDirectory does nothing if the folder exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                // An old copy is removed first so it cannot make the final File.Exists check pass.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (WebClient client = new WebClient())
                {
                    Uri uri = new Uri(url);
                    client.DownloadProgressChanged += WebClientDownloadProgressChanged;
                    client.DownloadFileCompleted += WebClientDownloadCompleted;
                    Console.WriteLine("Downloading file:");
                    client.DownloadFileAsync(uri, filePath);
                    // Blocks until WebClientDownloadCompleted sets the event.
                    completed.WaitOne();

                    // Success needs both a completion with no cancel or error and the file being
                    // present.
                    return result && File.Exists(filePath);
                }
            }
            catch (Exception ex)
            {
                // An exception from creating the folder, deleting the old file, parsing the Uri or
                // starting the download is written to the console and turned into false.
                Console.WriteLine("Was not able to download file!");
                Console.Write(ex);
                return false;
            }
        }

        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgressChanged != null)
                DownloadProgressChanged(sender, e);
        }

        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs args)
        {
            // A cancel or an error of any kind counts as failure.
            result = !args.Cancelled && args.Error == null;
            if (DownloadFileCompleted != null)
                DownloadFileCompleted(sender, args);
            // Set last, after subscribers have run, so StartDownload returns only once they
            // finish.
            completed.Set();
        }
    }
}
