/*
 * Settings window for a device driven through the static DFS100 calls. On load it registers a
 * connection callback with DFS100.Init; each connect event is moved to the UI thread, copies the
 * device's settings into the controls and starts a firmware update check. The Update button writes
 * the control values back one by one. A tool update check starts five seconds after load, and both
 * update prompts come back to the UI thread and share one flag so that only one dialog is open at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using MivoZa;
using MivoZaSDK;
using Win32Ex;
using FormControlEx;

namespace RaltaNor {
    public class MainForm : Form {
        #region Singleton stuff

        /// <summary>
        /// Set by the constructor; Program.ShowMessageBox falls back to this form when no control
        /// is given, so the most recently constructed form wins.
        /// </summary>
        private static MainForm theInstance;
        public static MainForm Instance {
            get { return theInstance; }
        }

        #endregion // Singleton stuff

        #region Initialization

        /// <summary>
        /// These command IDs arrive in WParam of WM_SYSCOMMAND and are matched in WndProc.
        /// </summary>
        private const int SYSMENU_ABOUT_ID = 0x1; // 8 pos
        private const int SYSMENU_CHECK_UPDATE = 0x2; // 6 pos

        /// <summary>
        /// The same delegate instance is given to DFS100.Init at load and in ReconnectUSB, and is
        /// reposted by BeginInvoke to re-enter DeviceConnectedHandler on the UI thread.
        /// </summary>
        private ConnectedCallback connectedCb;
        /// <summary>
        /// Filled on each connect and not cleared on disconnect; the version properties read hwInfo
        /// only while Connected is true.
        /// </summary>
        private MODEL_INFORMATION modelInfo = new MODEL_INFORMATION();
        private HW_INFORMATION hwInfo = new HW_INFORMATION();

        /// <summary>
        /// theInstance is set before anything else; InitSystemMenu reads this.Handle, which creates
        /// the window handle at that point if it does not exist yet.
        /// </summary>
        public MainForm() {
            theInstance = this;

            InitializeComponent();
            this.UpdateFormIcon();
            InitSystemMenu();
            connectedCb = new ConnectedCallback(DeviceConnectedHandler);
        }

        /// <summary>
        /// Items are inserted by position in ascending order, so each lands at its enum index after
        /// the earlier inserts have shifted the menu: separator at 5, Check for Updates at 6,
        /// separator at 7, About at 8.
        /// </summary>
        private void InitSystemMenu() {
            IntPtr sysMenu = WindowAPI.GetSystemMenu(this.Handle, false);
            WindowAPI.InsertMenu(sysMenu, (Int32)SystemMenuPosition.Separator1, WindowAPI.MenuFlags.MF_BYPOSITION | WindowAPI.MenuFlags.MF_SEPARATOR, 0, string.Empty);
            WindowAPI.InsertMenu(sysMenu, (Int32)SystemMenuPosition.CheckUpdate, WindowAPI.MenuFlags.MF_BYPOSITION | WindowAPI.MenuFlags.MF_STRING, SYSMENU_CHECK_UPDATE, "Check for Updates...");
            WindowAPI.InsertMenu(sysMenu, (Int32)SystemMenuPosition.Separator2, WindowAPI.MenuFlags.MF_BYPOSITION | WindowAPI.MenuFlags.MF_SEPARATOR, 0, string.Empty);
            WindowAPI.InsertMenu(sysMenu, (Int32)SystemMenuPosition.About, WindowAPI.MenuFlags.MF_BYPOSITION | WindowAPI.MenuFlags.MF_STRING, SYSMENU_ABOUT_ID, "About…");
        }

        private enum SystemMenuPosition : int {
            Separator1 = 5,
            CheckUpdate = 6,
            Separator2 = 7,
            About = 8
        }

        /// <summary>
        /// Both custom commands open modal dialogs; every message, including these, still goes to
        /// base.WndProc so the standard system commands keep working.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if (m.Msg == WindowAPI.WM_SYSCOMMAND) {
                switch (m.WParam.ToInt32()) {
                    case MainForm.SYSMENU_ABOUT_ID: {
                            AboutBox dlg = new AboutBox();
                            dlg.ShowDialog(this);
                            break;
                        }
                    case MainForm.SYSMENU_CHECK_UPDATE: {
                            CheckUpdateForm dlg = new CheckUpdateForm();
                            dlg.ShowDialog(this);
                            break;
                        }
                }
            }
            base.WndProc(ref m);
        }

        #endregion // Initialization

        #region Public APIs

        /// <summary>
        /// Set by DeviceConnectedHandler; the version properties return empty strings while it is
        /// false.
        /// </summary>
        public bool Connected { get; set; }

        public void ResetUSB() {
            DFS100.Free();
        }
        /// <summary>
        /// Reuses connectedCb so connection events again reach DeviceConnectedHandler.
        /// </summary>
        public void ReconnectUSB() {
            DFS100.Init(this.connectedCb);
        }
        /// <summary>
        /// Joins main and sub version with a dot, e.g. 2 and 5 give "2.5"; empty when disconnected.
        /// </summary>
        public string HWVersion {
            get {
                if (Connected) {
                    return String.Format("{0}.{1}", hwInfo.HWMainVersion, hwInfo.HWSubVersion);
                } else {
                    return "";
                }
            }
        }
        public string FWVersion {
            get {
                if (Connected) {
                    return String.Format("{0}.{1}", hwInfo.FWMainVersion, hwInfo.FWSubVersion);
                } else {
                    return "";
                }
            }
        }
        public string FWMainVersion {
            get {
                if (Connected) {
                    return hwInfo.FWMainVersion.ToString();
                } else {
                    return "";
                }
            }
        }
        public string FWSubVersion {
            get {
                if (Connected) {
                    return hwInfo.FWSubVersion.ToString();
                } else {
                    return "";
                }
            }
        }

        #endregion // Public APIs

        #region Firmware Update & Live Update

        /// <summary>
        /// Each call creates a new checker; DeviceConnectedHandler calls this on every connect.
        /// PromptUpdate is assigned before t.Start, so it is set before the worker runs.
        /// IsBackground keeps the thread from holding the process open at exit.
        /// </summary>
        private void UpdateFirmwareCheck() {
            LiveUpdate.FirmwareLiveUpdate fwUpdate = new LiveUpdate.FirmwareLiveUpdate();
            Thread t = new Thread(() => fwUpdate.CheckLatestVersionThread(Properties.Settings.Default.IgnoreVersionFW));
            t.IsBackground = true;
            fwUpdate.PromptUpdate = new LiveUpdate.FirmwareLiveUpdate.PromptUpdateCallback(PromptFirmwareUpdate);
            t.Start();
        }

        /// <summary>
        /// Same pattern as the firmware check, passing the ignored tool version instead.
        /// </summary>
        private void UpdateToolCheck() {
            LiveUpdate.ToolLiveUpdate toolUpdate = new LiveUpdate.ToolLiveUpdate();
            Thread t = new Thread(() => toolUpdate.CheckLatestVersionThread(Properties.Settings.Default.IgnoreVersionAP));
            t.IsBackground = true;
            toolUpdate.PromptUpdate = new LiveUpdate.ToolLiveUpdate.PromptUpdateCallback(PromptToolUpdate);
            t.Start();
        }

        /// <summary>
        /// Called from the checking thread: Invoke runs it again on the UI thread and blocks the
        /// worker until the user answers. If another prompt is already open, it returns No at once
        /// and leaves the settings alone. On No, a ticked ignore box stores this version; otherwise
        /// the stored one is cleared, and then the settings are saved. Other answers leave the
        /// settings unchanged.
        /// </summary>
        private DialogResult PromptFirmwareUpdate(string version) {
            if (this.InvokeRequired) {
                LiveUpdate.FirmwareLiveUpdate.PromptUpdateCallback d = new LiveUpdate.FirmwareLiveUpdate.PromptUpdateCallback(PromptFirmwareUpdate);
                return (DialogResult)(this.Invoke(d, new object[] { version }));
            }

            if (IsInConfirmUpdate) {
                return DialogResult.No;
            } else {
                IsInConfirmUpdate = true;
                LiveUpdateConfirmForm dlg = new LiveUpdateConfirmForm("A new firmware image (ver." + version + ") is available. Update now?", "Update", MessageBoxIcon.Question);
                DialogResult ret = dlg.ShowDialog();
                if (ret == DialogResult.No) {
                    if (dlg.IgnoreUpdate) {
                        Properties.Settings.Default.IgnoreVersionFW = version;
                    } else {
                        Properties.Settings.Default.IgnoreVersionFW = "";
                    }
                    Properties.Settings.Default.Save();
                }
                IsInConfirmUpdate = false;
                return ret;
            }
        }

        /// <summary>
        /// Same flow as PromptFirmwareUpdate, but it stores the ignored version in IgnoreVersionAP.
        /// </summary>
        private DialogResult PromptToolUpdate(string version) {
            if (this.InvokeRequired) {
                LiveUpdate.ToolLiveUpdate.PromptUpdateCallback d = new LiveUpdate.ToolLiveUpdate.PromptUpdateCallback(PromptToolUpdate);
                return (DialogResult)(this.Invoke(d, new object[] { version }));
            }

            if (IsInConfirmUpdate) {
                return DialogResult.No;
            } else {
                IsInConfirmUpdate = true;
                LiveUpdateConfirmForm dlg = new LiveUpdateConfirmForm("A new version (" + version + ") is available. Update now?", "Update", MessageBoxIcon.Question);
                DialogResult ret = dlg.ShowDialog();
                if (ret == DialogResult.No) {
                    if (dlg.IgnoreUpdate) {
                        Properties.Settings.Default.IgnoreVersionAP = version;
                    } else {
                        Properties.Settings.Default.IgnoreVersionAP = "";
                    }
                    Properties.Settings.Default.Save();
                }
                IsInConfirmUpdate = false;
                return ret;
            }
        }

        /// <summary>
        /// Shared by both prompts and only touched on the UI thread. A second prompt can still
        /// arrive while a dialog is open, because the modal dialog's message loop handles Invoke
        /// calls.
        /// </summary>
        private bool IsInConfirmUpdate { get; set; }

        #endregion // Firmware Update & Live Update

        #region Device Connection Handling

        /// <summary>
        /// Calls from other threads are reposted with BeginInvoke and return at once. Each setting
        /// is copied into its control only when its getter returns true; otherwise the control
        /// keeps its value. A nonzero circle mode ticks the checkbox. A disconnect only clears
        /// Connected and the title, so the controls keep their last values.
        /// </summary>
        private void DeviceConnectedHandler(bool connected) {
            if (this.InvokeRequired) {
                this.BeginInvoke(this.connectedCb, connected);
                return;
            }
            this.Connected = connected;

            this.Cursor = Cursors.WaitCursor;
            if (connected) {
                DFS100.GetDeviceInformation(out modelInfo);
                DFS100.GetHWInformation(out hwInfo);

                int defaultPattern;
                if (DFS100.GetDefaultPattern(out defaultPattern)) {
                    this.comboDefaultPattern.SelectedIndex = defaultPattern;
                }

                int jouleThreshold;
                if (DFS100.GetJouleThreshold(out jouleThreshold)) {
                    this.numJouleThreshold.SafeSetValue(jouleThreshold);
                }

                int circleMode;
                if (DFS100.GetCircleMode(out circleMode)) {
                    this.checkCircleMode.Checked = (circleMode != 0);
                }

                int autoOff;
                if (DFS100.GetAutoOffTime(out autoOff)) {
                    // Like the joule threshold, a device value outside 180 to 600 is brought
                    // into the control's range.
                    this.numAutoOff.SafeSetValue(autoOff);
                }

                UpdateFirmwareCheck();
            }
            this.Cursor = Cursors.Default;

            this.UpdateFormTitle(connected);
        }

        /// <summary>
        /// Can be called from any thread; when connected, the title also shows the value returned
        /// by DFS100.GetSerialNumber.
        /// </summary>
        private void UpdateFormTitle(bool connected) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new ConnectedCallback(UpdateFormTitle), connected);
                return;
            }

            if (connected) {
                Text = Program.AssemblyTitleName + " (Device CONNECTED)    " + DFS100.GetSerialNumber();
            } else {
                Text = Program.AssemblyTitleName + " (Device DISCONNECTED)";
            }
        }

        #endregion // Device Connection Handling

        #region Event Handling

        /// <summary>
        /// The tool check is delayed 5000 ms on its own background thread so the form finishes
        /// loading first; UpdateToolCheck then starts a second background thread for the check
        /// itself.
        /// </summary>
        private void onFormLoad(object sender, EventArgs e) {
            DFS100.Init(this.connectedCb);

            Thread t = new Thread(() => {
                Thread.Sleep(5000);
                UpdateToolCheck();
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Calls DFS100.Free, the same call ResetUSB makes.
        /// </summary>
        private void onFormClosing(object sender, FormClosingEventArgs e) {
            DFS100.Free();
        }

        /// <summary>
        /// The four writes run in a fixed order, and a failure shows its own error box without
        /// stopping the later writes. A null control makes ShowMessageBox use MainForm.Instance.
        /// The checkbox is sent as 1 or 0, and the numeric values are cast from decimal to int.
        /// </summary>
        private void onUpdateClick(object sender, EventArgs e) {
            this.Cursor = Cursors.WaitCursor;
            if (!DFS100.SetDefaultPattern(this.comboDefaultPattern.SelectedIndex)) {
                Program.ShowMessageBox(null, "Error: update failed (default pattern)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!DFS100.SetJouleThreshold((int)numJouleThreshold.Value)) {
                Program.ShowMessageBox(null, "Error: update failed (joule threshold)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!DFS100.SetCircleMode((checkCircleMode.Checked) ? 1 : 0)) {
                Program.ShowMessageBox(null, "Error: update failed (circle mode)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!DFS100.SetAutoOffTime((int)numAutoOff.Value)) {
                Program.ShowMessageBox(null, "Error: update failed (auto off)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Cursor = Cursors.Default;
        }

        #endregion

        #region Windows Form Designer generated code

        private IContainer components = null;

        private System.Windows.Forms.Label labelDefaultPattern;
        private System.Windows.Forms.ComboBox comboDefaultPattern;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label labelCircleMode;
        private System.Windows.Forms.Label labelJouleThreshold;
        private System.Windows.Forms.NumericUpDown numJouleThreshold;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkCircleMode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numAutoOff;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// components stays null in InitializeComponent, so only base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Sets the combo items VT, VF and NSR, whose indexes 0 to 2 are exchanged with the device
        /// as the pattern value. Sets the joule range to 40–360 and the auto-off range to 180–600
        /// seconds, both in steps of 10. Wires Load, FormClosing and the Update button's Click to
        /// their handlers.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.labelDefaultPattern = new System.Windows.Forms.Label();
            this.comboDefaultPattern = new System.Windows.Forms.ComboBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.labelCircleMode = new System.Windows.Forms.Label();
            this.labelJouleThreshold = new System.Windows.Forms.Label();
            this.numJouleThreshold = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.checkCircleMode = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.numAutoOff = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numJouleThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoOff)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDefaultPattern
            // 
            this.labelDefaultPattern.Location = new System.Drawing.Point(123, 36);
            this.labelDefaultPattern.Name = "labelDefaultPattern";
            this.labelDefaultPattern.Size = new System.Drawing.Size(162, 25);
            this.labelDefaultPattern.TabIndex = 0;
            this.labelDefaultPattern.Text = "Default Pattern When On:";
            this.labelDefaultPattern.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboDefaultPattern
            // 
            this.comboDefaultPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDefaultPattern.FormattingEnabled = true;
            this.comboDefaultPattern.Items.AddRange(new object[] {
            "VT",
            "VF",
            "NSR"});
            this.comboDefaultPattern.Location = new System.Drawing.Point(301, 36);
            this.comboDefaultPattern.Name = "comboDefaultPattern";
            this.comboDefaultPattern.Size = new System.Drawing.Size(90, 25);
            this.comboDefaultPattern.TabIndex = 1;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(253, 231);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(102, 35);
            this.btnUpdate.TabIndex = 2;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.onUpdateClick);
            // 
            // labelCircleMode
            // 
            this.labelCircleMode.Location = new System.Drawing.Point(89, 76);
            this.labelCircleMode.Name = "labelCircleMode";
            this.labelCircleMode.Size = new System.Drawing.Size(196, 25);
            this.labelCircleMode.TabIndex = 3;
            this.labelCircleMode.Text = "Return To Initial ECG Pattern:";
            this.labelCircleMode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelJouleThreshold
            // 
            this.labelJouleThreshold.Location = new System.Drawing.Point(123, 116);
            this.labelJouleThreshold.Name = "labelJouleThreshold";
            this.labelJouleThreshold.Size = new System.Drawing.Size(162, 25);
            this.labelJouleThreshold.TabIndex = 4;
            this.labelJouleThreshold.Text = "Joule Threshold:";
            this.labelJouleThreshold.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numJouleThreshold
            // 
            this.numJouleThreshold.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numJouleThreshold.Location = new System.Drawing.Point(301, 116);
            this.numJouleThreshold.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.numJouleThreshold.Minimum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.numJouleThreshold.Name = "numJouleThreshold";
            this.numJouleThreshold.Size = new System.Drawing.Size(90, 25);
            this.numJouleThreshold.TabIndex = 5;
            this.numJouleThreshold.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numJouleThreshold.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(398, 116);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 25);
            this.label1.TabIndex = 6;
            this.label1.Text = "J";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkCircleMode
            // 
            this.checkCircleMode.AutoSize = true;
            this.checkCircleMode.Location = new System.Drawing.Point(301, 79);
            this.checkCircleMode.Name = "checkCircleMode";
            this.checkCircleMode.Size = new System.Drawing.Size(66, 21);
            this.checkCircleMode.TabIndex = 7;
            this.checkCircleMode.Text = "Enable";
            this.checkCircleMode.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(123, 156);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(162, 25);
            this.label2.TabIndex = 8;
            this.label2.Text = "Auto Off:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numAutoOff
            // 
            this.numAutoOff.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numAutoOff.Location = new System.Drawing.Point(301, 156);
            this.numAutoOff.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.numAutoOff.Minimum = new decimal(new int[] {
            180,
            0,
            0,
            0});
            this.numAutoOff.Name = "numAutoOff";
            this.numAutoOff.Size = new System.Drawing.Size(90, 25);
            this.numAutoOff.TabIndex = 9;
            this.numAutoOff.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numAutoOff.Value = new decimal(new int[] {
            180,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(397, 156);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(97, 25);
            this.label3.TabIndex = 10;
            this.label3.Text = "seconds";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 277);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numAutoOff);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkCircleMode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numJouleThreshold);
            this.Controls.Add(this.labelJouleThreshold);
            this.Controls.Add(this.labelCircleMode);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.comboDefaultPattern);
            this.Controls.Add(this.labelDefaultPattern);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(640, 165);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MivoZa DFS100";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onFormClosing);
            this.Load += new System.EventHandler(this.onFormLoad);
            ((System.ComponentModel.ISupportInitialize)(this.numJouleThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoOff)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
