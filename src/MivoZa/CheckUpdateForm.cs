/*
 * A dialog that, once shown, asks the update server for the newest tool and firmware on a
 * background thread and enables an Update button only when a newer version is listed. Each update
 * file gives a version on its first line and a file name on its second; ShowLatestVersion compares
 * the version with the installed one and returns that name, which the click handlers later pass to
 * Download. Download fetches the file on another thread, moves the progress bar, then runs an
 * install action on the UI thread: starting the new tool and exiting, or handing the file to
 * ISP.FirmwareUpdate.Update and deleting it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LiveUpdate;
using RaltaNor;

namespace MivoZa
{
    class CheckUpdateForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelTool;
        private System.Windows.Forms.Label labelToolVersion;
        private System.Windows.Forms.Button buttonUpdateTool;
        private System.Windows.Forms.Label labelFW;
        private System.Windows.Forms.Label labelFWVersion;
        private System.Windows.Forms.Button buttonUpdateFW;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnClose;

        // The files named on the second line of each update.txt.
        private string toolFile;
        private string fwFile;

        public CheckUpdateForm()
        {
            InitializeComponent();
            FormControlEx.ControlEx.UpdateFormIcon(this);
        }

        private void onShown(object sender, EventArgs e)
        {
            // The server reads run off the UI thread, so the dialog draws and stays responsive
            // while they wait.
            Thread t = new Thread(CheckLatestVersions);
            t.IsBackground = true;
            t.Start();
        }

        // Runs on a background thread. The user asked, so ignored versions are shown too.
        private void CheckLatestVersions()
        {
            // The whole check holds LiveUpdateLock.theLock, so it cannot overlap other code that
            // takes the same lock.
            lock (LiveUpdateLock.theLock)
            {
                string[] lines = ReadUpdateFile(ToolLiveUpdate.VersionUrl);
                if (lines != null)
                {
                    // Only a server that answered sets ToolLiveUpdate.Checked; a failed read
                    // leaves it as it was.
                    ToolLiveUpdate.Checked = true;
                }
                toolFile = ShowLatestVersion(lines, ToolLiveUpdate.ToolVersion, this.labelToolVersion, this.buttonUpdateTool);

                // With no device connected the firmware file is never read, fwFile stays null and
                // its button stays disabled.
                if (MainForm.Instance.Connected)
                {
                    fwFile = ShowLatestVersion(ReadUpdateFile(FirmwareLiveUpdate.VersionUrl), FirmwareLiveUpdate.Version, this.labelFWVersion, this.buttonUpdateFW);
                }
                else
                {
                    Program.SetControlText(this, this.labelFWVersion, "No device is connected");
                }
            }
        }

        private static string[] ReadUpdateFile(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // TrimEnd drops a trailing newline so no empty last entry appears;
                    // "1.2\r\nTool.exe\r\n" becomes ["1.2\r", "Tool.exe"], and the later Trim
                    // calls remove the "\r".
                    return client.DownloadString(url).TrimEnd().Split('\n');
                }
            }
            catch (Exception)
            {
                // Any failure, network or HTTP, becomes null, which ShowLatestVersion reports as
                // an unreachable server.
                return null;
            }
        }

        private string ShowLatestVersion(string[] lines, string installed, Label label, Button button)
        {
            if (lines == null)
            {
                Program.SetControlText(this, label, String.Format("Installed: {0}    The update server could not be reached", installed));
                return null;
            }

            // Split always returns at least one element, so lines[0] exists even for an empty
            // download.
            string version = lines[0].Trim();
            Program.SetControlText(this, label, String.Format("Installed: {0}    Newest: {1}", installed, version));
            // The button is enabled only when a file name is listed and
            // Utils.CheckVersion(version, installed) is positive; otherwise null keeps the button
            // off.
            if (lines.Length < 2 || Utils.CheckVersion(version, installed) <= 0)
            {
                return null;
            }
            Program.SetControlEnabled(this, button, true);
            return lines[1].Trim();
        }

        private void onUpdateToolClick(object sender, EventArgs e)
        {
            Download(ToolLiveUpdate.FolderUrl, toolFile, filePath =>
            {
                Process.Start(new ProcessStartInfo(filePath));
                Application.Exit();
            });
        }

        private void onUpdateFWClick(object sender, EventArgs e)
        {
            Download(FirmwareLiveUpdate.FolderUrl, fwFile, filePath =>
            {
                ISP.FirmwareUpdate.Update(filePath);
                File.Delete(filePath);
            });
        }

        // Downloads folderUrl + file into the data folder off the UI thread, then hands it to
        // install on the UI thread.
        private void Download(string folderUrl, string file, Action<string> install)
        {
            // Both buttons go off before the download starts, so a second click cannot start a
            // parallel download.
            this.buttonUpdateTool.Enabled = false;
            this.buttonUpdateFW.Enabled = false;

            Thread t = new Thread(() =>
            {
                string filePath = Utils.DataFolder() + file;
                ISP.FileDownloadHandler download = new ISP.FileDownloadHandler(folderUrl + file, filePath);
                // BeginInvoke posts the progress update without making the download thread wait
                // for the UI.
                download.DownloadProgressChanged += (s, e) => this.BeginInvoke(new Action(() => this.progressBar.Value = e.ProgressPercentage));
                if (download.StartDownload())
                {
                    // Invoke runs the install action on the UI thread and blocks this thread until
                    // it returns.
                    this.Invoke(install, filePath);
                }
                else
                {
                    Program.ShowMessageBox(this, "Error: download failed (" + file + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            });
            t.IsBackground = true;
            t.Start();
        }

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
        /// Designer layout: both Update buttons start disabled with "Checking..." beside them,
        /// Close is the CancelButton so Esc closes the dialog, and Shown is wired to onShown to
        /// start the check.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTool = new System.Windows.Forms.Label();
            this.labelToolVersion = new System.Windows.Forms.Label();
            this.buttonUpdateTool = new System.Windows.Forms.Button();
            this.labelFW = new System.Windows.Forms.Label();
            this.labelFWVersion = new System.Windows.Forms.Label();
            this.buttonUpdateFW = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTool
            // 
            this.labelTool.Location = new System.Drawing.Point(12, 16);
            this.labelTool.Name = "labelTool";
            this.labelTool.Size = new System.Drawing.Size(60, 25);
            this.labelTool.TabIndex = 0;
            this.labelTool.Text = "Tool:";
            this.labelTool.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelToolVersion
            // 
            this.labelToolVersion.Location = new System.Drawing.Point(72, 16);
            this.labelToolVersion.Name = "labelToolVersion";
            this.labelToolVersion.Size = new System.Drawing.Size(360, 25);
            this.labelToolVersion.TabIndex = 1;
            this.labelToolVersion.Text = "Checking...";
            this.labelToolVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonUpdateTool
            // 
            this.buttonUpdateTool.Enabled = false;
            this.buttonUpdateTool.Location = new System.Drawing.Point(441, 16);
            this.buttonUpdateTool.Name = "buttonUpdateTool";
            this.buttonUpdateTool.Size = new System.Drawing.Size(87, 25);
            this.buttonUpdateTool.TabIndex = 2;
            this.buttonUpdateTool.Text = "Update";
            this.buttonUpdateTool.Click += new System.EventHandler(this.onUpdateToolClick);
            // 
            // labelFW
            // 
            this.labelFW.Location = new System.Drawing.Point(12, 52);
            this.labelFW.Name = "labelFW";
            this.labelFW.Size = new System.Drawing.Size(60, 25);
            this.labelFW.TabIndex = 3;
            this.labelFW.Text = "F/W:";
            this.labelFW.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelFWVersion
            // 
            this.labelFWVersion.Location = new System.Drawing.Point(72, 52);
            this.labelFWVersion.Name = "labelFWVersion";
            this.labelFWVersion.Size = new System.Drawing.Size(360, 25);
            this.labelFWVersion.TabIndex = 4;
            this.labelFWVersion.Text = "Checking...";
            this.labelFWVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonUpdateFW
            // 
            this.buttonUpdateFW.Enabled = false;
            this.buttonUpdateFW.Location = new System.Drawing.Point(441, 52);
            this.buttonUpdateFW.Name = "buttonUpdateFW";
            this.buttonUpdateFW.Size = new System.Drawing.Size(87, 25);
            this.buttonUpdateFW.TabIndex = 5;
            this.buttonUpdateFW.Text = "Update";
            this.buttonUpdateFW.Click += new System.EventHandler(this.onUpdateFWClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 92);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(516, 23);
            this.progressBar.TabIndex = 6;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(441, 127);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(87, 25);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            // 
            // CheckUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(541, 164);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonUpdateFW);
            this.Controls.Add(this.labelFWVersion);
            this.Controls.Add(this.labelFW);
            this.Controls.Add(this.buttonUpdateTool);
            this.Controls.Add(this.labelToolVersion);
            this.Controls.Add(this.labelTool);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckUpdateForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Check for Updates";
            this.Shown += new System.EventHandler(this.onShown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
