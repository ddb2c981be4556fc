/*
 * Starts a single instance of the settings window: a named mutex decides whether this process runs
 * MainForm, or brings another running copy forward and exits. Static helpers move message boxes
 * and control changes onto the UI thread, and three properties read assembly attributes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

using Win32Ex;

namespace RaltaNor {
    static class Program {
        /// <summary>
        /// The "Global\\" prefix added in Main makes the mutex name visible across sessions.
        /// </summary>
        static string appGuid = "GardeNia-{E2EB203D-A291-476C-BF79-6F9B45F62CE1}";

        /// <summary>
        /// Entry point.
        /// </summary>
        [STAThread]
        static void Main() {
            // WaitOne with a zero timeout returns at once; false means another process holds the
            // mutex. The using block keeps the handle open until Application.Run returns.
            using (Mutex mutex = new Mutex(false, "Global\\" + appGuid)) {
                if (!mutex.WaitOne(0, false)) {
                    // Brings forward the first other process with the same process name; if none
                    // is found, this instance simply exits.
                    Process curProc = Process.GetCurrentProcess();
                    Process[] procs = Process.GetProcessesByName(curProc.ProcessName);
                    foreach (Process proc in procs) {
                        if (proc.Id != curProc.Id) {
                            WindowAPI.SetForegroundWindow(proc.MainWindowHandle);
                            break;
                        }
                    }
                    return;
                }

                GC.Collect();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }

        #region delegates & helpers

        private delegate DialogResult ShowMessageBoxCallback(Control syncCtrl, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        /// <summary>
        /// A null syncCtrl falls back to MainForm.Instance. From another thread, Invoke re-enters
        /// on the UI thread and blocks until the box closes, returning its result. An empty caption
        /// is replaced by a fixed default.
        /// </summary>
        public static DialogResult ShowMessageBox(Control syncCtrl, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
            if (syncCtrl == null) {
                syncCtrl = MainForm.Instance;
            }

            if (syncCtrl.InvokeRequired) {
                ShowMessageBoxCallback d = new ShowMessageBoxCallback(ShowMessageBox);
                return (DialogResult)syncCtrl.Invoke(d, new object[] { syncCtrl, text, caption, buttons, icon });
            } 
            
            if (string.IsNullOrEmpty(caption)) {
                caption = "MivoZa DFS100";
            }

            return MessageBox.Show(text, caption, buttons, icon);
        }

        private delegate void SetControlEnabledCallback(Control syncCtrl, Control ctrl, bool enable);
        /// <summary>
        /// Uses BeginInvoke, so from another thread it returns before the change is applied.
        /// </summary>
        public static void SetControlEnabled(Control syncCtrl, Control ctrl, bool enable) {
            if (syncCtrl.InvokeRequired) {
                syncCtrl.BeginInvoke(new SetControlEnabledCallback(SetControlEnabled), new object[] { syncCtrl, ctrl, enable });
            } else {
                ctrl.Enabled = enable;
            }
        }

        private delegate void SetControlTextCallback(Control syncCtrl, Control ctrl, string text);
        /// <summary>
        /// Same as SetControlEnabled, but it sets Text; the change is also applied later when
        /// called off the UI thread.
        /// </summary>
        public static void SetControlText(Control syncCtrl, Control ctrl, string text) {
            if (syncCtrl.InvokeRequired) {
                syncCtrl.BeginInvoke(new SetControlTextCallback(SetControlText), new object[] { syncCtrl, ctrl, text });
            } else {
                ctrl.Text = text;
            }
        }

        #endregion // delegates & helpers

        #region Assembly Attribute Accessors

        /// <summary>
        /// Reads the first AssemblyTitleAttribute of the executing assembly, or returns "" if there
        /// is none; UpdateFormTitle uses it. The two properties below follow the same pattern.
        /// </summary>
        public static string AssemblyTitleName {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0) {
                    return ((AssemblyTitleAttribute)attributes[0]).Title;
                }
                return "";
            }
        }
        public static string AssemblyProductName {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0) {
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
                return "";
            }
        }
        public static string AssemblyFileVersion {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length > 0) {
                    return ((AssemblyFileVersionAttribute)attributes[0]).Version;
                }
                return "";
            }
        }

        #endregion
    }
}
