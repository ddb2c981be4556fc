/*
 * Checks the update server for a newer build of this application, downloads the installer, and on
 * the user's approval starts it and exits. The folder comes from the first part of the assembly
 * file version, so all builds with the same major version read the same update.txt, whose first
 * line is the newest version and second line the installer's file name. Unlike the firmware check,
 * this one downloads the installer before asking the user. The shared lock keeps it from running
 * alongside the firmware check.
 */
using RaltaNor;
using MivoZa;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace LiveUpdate
{
    class ToolLiveUpdate
    {
        public delegate DialogResult PromptUpdateCallback(string version);

        public ToolLiveUpdate.PromptUpdateCallback PromptUpdate = null;

        public static string BaseDirectoryUrl
        {
            get
            {
                return RaltaNor.Properties.Settings.Default.UpdateServerUrl + "AP/";
            }
        }
        public static string ToolVersion
        {
            get
            {
                return RaltaNor.Program.AssemblyFileVersion;
            }
        }
        public static string FolderName
        {
            get
            {
                string versionHeader = ToolVersion.Split('.')[0];
                return string.Format("{0}.0", versionHeader);
            }
        }
        public static string FolderUrl
        {
            get
            {
                return ToolLiveUpdate.BaseDirectoryUrl + ToolLiveUpdate.FolderName + "/";
            }
        }
        public static string VersionUrl
        {
            get
            {
                return ToolLiveUpdate.BaseDirectoryUrl + ToolLiveUpdate.FolderName + "/update.txt";
            }
        }
        /// <summary>
        /// When true, CheckLatestVersionThread returns at once without contacting the server.
        /// </summary>
        public static bool Checked
        {
            get;
            set;
        }

        public void CheckLatestVersionThread(String ignoreVersion)
        {
            lock (LiveUpdateLock.theLock)
            using (WebClient client = new WebClient())
            {
                // Tested inside the lock, so a call that waited on the firmware updater still sees
                // a value set in the meantime.
                if (Checked) return;

                string destFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                try
                {
                    client.DownloadFile(ToolLiveUpdate.VersionUrl, destFilePath);
                }
                catch (System.Exception)
                {
                    return;
                }

                string[] lines = File.ReadAllLines(destFilePath);
                File.Delete(destFilePath);
                if (lines.Length < 2)
                    return;

                string version = lines[0].Trim();
                if (Utils.CheckVersion(version, ToolVersion) <= 0) return;

                if (String.Compare(version, ignoreVersion) == 0) return;

                // PromptUpdate is required, and this test comes before the installer download, so
                // nothing is fetched when no prompt is available.
                if (PromptUpdate == null)
                    throw new Exception();

                string file = lines[1].Trim();
                string url = FolderUrl + file;
                // The .exe suffix lets the shell treat the file as a program when it is started.
                destFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + ".exe";
                try
                {
                    client.DownloadFile(url, destFilePath);
                }
                catch (System.Exception)
                {
                    return;
                }

                // Any answer other than Yes discards the installer.
                if (PromptUpdate(version) != DialogResult.Yes)
                {
                    // Delete installer before exit
                    File.Delete(destFilePath);
                    return;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(destFilePath);
                Process.Start(startInfo);
                // The installer keeps running as its own process while Application.Exit closes
                // this application's forms.
                Application.Exit();
            }
        }
    }
}
