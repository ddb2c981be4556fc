/*
 * Checks an update server for newer device firmware and, if the user agrees, downloads the image
 * and hands it to the firmware update routine. URLs are built from a configured base plus a folder
 * named after the device's main firmware version. Each folder has its own update.txt, whose first
 * line is the latest version and second line the image file name. The check runs under a lock
 * shared with the tool updater, so the two checks never overlap. PromptUpdate must be assigned
 * before the check is run.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using MivoZa;
using RaltaNor;

namespace LiveUpdate
{
    class LiveUpdateLock
    {
        /// <summary>
        /// Shared by both live-update classes; holding it serializes their whole check, download
        /// and install sequence.
        /// </summary>
        public static object theLock = new object();
    }

    class FirmwareLiveUpdate
    {
        public delegate DialogResult PromptUpdateCallback(string version);

        /// <summary>
        /// Called with the newer version string; a No answer ends the check.
        /// </summary>
        public FirmwareLiveUpdate.PromptUpdateCallback PromptUpdate = null;

        public static string BaseDirectoryUrl
        {
            get
            {
                return RaltaNor.Properties.Settings.Default.UpdateServerUrl + "FW/";
            }
        }
        public static string Version
        {
            get
            {
                return RaltaNor.MainForm.Instance.FWVersion;
            }
        }
        public static string FolderName
        {
            get
            {
                // For main version 3 this gives V3px.
                return "V" + RaltaNor.MainForm.Instance.FWMainVersion + "px";
            }
        }
        public static string FolderUrl
        {
            get
            {
                return FirmwareLiveUpdate.BaseDirectoryUrl + FirmwareLiveUpdate.FolderName + "/";
            }
        }
        public static string VersionUrl
        {
            get
            {
                return FirmwareLiveUpdate.BaseDirectoryUrl + FirmwareLiveUpdate.FolderName + "/update.txt";
            }
        }

        /// <summary>
        /// Returns quietly when the manifest download fails, the manifest has fewer than two lines,
        /// no device is connected, the version is not newer than the device's, or it equals
        /// ignoreVersion.
        /// </summary>
        public void CheckLatestVersionThread(String ignoreVersion)
        {
            lock (LiveUpdateLock.theLock)
            using (WebClient client = new WebClient())
            {
                string destFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                try
                {
                    client.DownloadFile(FirmwareLiveUpdate.VersionUrl, destFilePath);
                }
                catch (System.Exception)
                {
                    return;
                }

                string[] lines = File.ReadAllLines(destFilePath);
                File.Delete(destFilePath);
                if (lines.Length < 2)
                    return;

                if (!MainForm.Instance.Connected) return;

                string version = lines[0].Trim();
                // Only a positive CheckVersion result lets the check go on.
                if (Utils.CheckVersion(version, Version) <= 0) return;

                if (String.Compare(version, ignoreVersion) == 0) return;

                if (PromptUpdate == null)
                    throw new Exception();

                if (PromptUpdate(version) == DialogResult.No) return;

                string file = lines[1].Trim();
                string url = FolderUrl + file;
                destFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {
                    client.DownloadFile(url, destFilePath);
                }
                catch (System.Exception)
                {
                    return;
                }

                // Runs the full firmware update flow, which marshals itself onto the UI thread;
                // the image is deleted only after that returns.
                ISP.FirmwareUpdate.Update(destFilePath);

                // Delete downloaded firmware image after update
                File.Delete(destFilePath);

            }
        }
    }
}
