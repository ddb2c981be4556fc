/*
 * A progress dialog with no control box that programs the device as soon as it is shown and closes
 * itself with OK on success or Abort on failure. Programming runs on a background thread; each
 * reported percentage updates the bar and the status text, and the final DialogResult is set on
 * the UI thread, which ends the modal dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MivoZaSDK;
using RaltaNor;

namespace MivoZa
{
    class UpdateFWDlg : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelStatus;

        public UpdateFWDlg()
        {
            InitializeComponent();
            FormControlEx.ControlEx.UpdateFormIcon(this);
        }

        private void onShown(object sender, EventArgs e)
        {
            Thread t = new Thread(ProgramDevice);
            t.IsBackground = true;
            t.Start();
        }

        // Runs on a background thread: the device's boot loader takes the image loaded by
        // FirmwareUpdate.Update.
        private void ProgramDevice()
        {
            // The callback runs on the programming thread, so the bar is updated through
            // BeginInvoke rather than directly.
            int ret = DFS100.UpdateFwProgramDevice(percent =>
            {
                this.BeginInvoke(new Action(() => this.progressBar.Value = percent));
                Program.SetControlText(this, this.labelStatus, String.Format("Updating F/W... {0}%", percent));
            });

            DialogResult result = DialogResult.OK;
            // A return of 0 means success; any other code is shown in the error message, as in
            // "Error: F/W update failed (-2)".
            if (ret == 0)
            {
                Program.SetControlText(this, this.labelStatus, "F/W update completed.");
                // After success the main form reconnects to the device over USB.
                MainForm.Instance.ReconnectUSB();
            }
            else
            {
                Program.SetControlText(this, this.labelStatus, "F/W update failed.");
                Program.ShowMessageBox(this, String.Format("Error: F/W update failed ({0})", ret), "MivoZa Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = DialogResult.Abort;
            }
            // Setting DialogResult closes a dialog shown with ShowDialog; it must happen on the UI
            // thread, hence Invoke.
            this.Invoke(new Action(() => this.DialogResult = result));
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
        /// ControlBox is false, so the user has no way to close the dialog while programming runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.TabIndex = 0;
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 12);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(360, 20);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "Updating F/W...";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UpdateFWDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 78);
            this.ControlBox = false;
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UpdateFWDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MivoZa Firmware Update";
            this.Shown += new System.EventHandler(this.onShown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
