/*
 * Loads a firmware BIN image through the device SDK, checks it against the connected device's main
 * version, asks the user to confirm, then resets the USB link and shows the update dialog. Update
 * may be called from any thread: off the UI thread it calls itself again through the main form's
 * Invoke, so all message boxes and dialogs run on the UI thread. Each failed check shows a message
 * box and returns before the device is touched. If the update dialog ends with anything other than
 * OK, the USB connection is re-established.
 */
using System;
using System.Windows.Forms;
using RaltaNor;

namespace ISP
{
    class FirmwareUpdate
    {
        /// <summary>
        /// Matches Update's signature so the call can be marshalled with Control.Invoke.
        /// </summary>
        private delegate void UpdateCallback(string filePath);

        public static void Update(string filePath)
        {
            // Invoke is synchronous, so the calling thread waits for the UI-thread run of Update
            // to finish; the return stops the body from running a second time.
            if (MainForm.Instance.InvokeRequired)
            {
                UpdateCallback cb = new UpdateCallback(FirmwareUpdate.Update);
                MainForm.Instance.Invoke(cb, new object[] { filePath });
                return;
            }

            int ret = 0;
            int subVersion = 0;
            int mainVersion = 0;
            // The SDK call fills mainVersion and subVersion from the image; a negative return
            // means the load failed, zero or above continues.
            if (0 > (ret = MivoZaSDK.DFS100.UpdateFwLoadBinFile(filePath, ref mainVersion, ref subVersion)))
            {
                // Codes -1 through -6 get their own message; any other negative code returns with
                // no message.
                switch (ret)
                {
                    case -1:
                        MessageBox.Show("Open BIN File Failed!", "Load BIN File Failed");
                        break;
                    case -2:
                        MessageBox.Show("Can't Solve BIN File Size!", "Load BIN File Failed");
                        break;
                    case -3:
                        MessageBox.Show("BIN File Size incorrect!", "Load BIN File Failed");
                        break;
                    case -4:
                        MessageBox.Show("Can't Allocate BIN Buffer!", "Load BIN File Failed");
                        break;
                    case -5:
                        MessageBox.Show("Read BIN File Failed!", "Load BIN File Failed");
                        break;
                    case -6:
                        MessageBox.Show("Wrong BIN File Information!", "Load BIN File Failed");
                        break;
                    default:
                        break;
                }
                return;
            }

            // An empty main version on the main form is read as no device being connected.
            string mainFWVersion = MainForm.Instance.FWMainVersion;
            if (string.IsNullOrEmpty(mainFWVersion))
            {
                MessageBox.Show("Error: device is not connected", "MivoZa Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Only the main version must match, so an image 3.7 is accepted on a device at 3.2 but
            // not on one at 4.2. Convert.ToInt32 throws if the stored version is not an integer
            // string.
            if (mainVersion != Convert.ToInt32(mainFWVersion))
            {
                var whatMsg = string.Format("Error: the fw image (ver.{0}.{1}) is not compatible with this device (ver.{2}.{3})", mainVersion, subVersion, MainForm.Instance.FWMainVersion, MainForm.Instance.FWSubVersion);

                MessageBox.Show(whatMsg, "MivoZa Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // Create message string.
            string msg = "You are going to update the device firmware. Please be cautious as there are risks of losing data if improper options are performed during the period.\n" +
                         "Are you sure to be continue？\n\n" +
                         "Current Firmware Number is：" + MainForm.Instance.FWMainVersion + "." + MainForm.Instance.FWSubVersion + "\n" +
                         "The selected Firmware Number is：" + mainVersion.ToString() + "." + subVersion.ToString() + "\n\n" +
                         "WARNING :\n" +
                         "1. Do not turn off power or remove USB cable during updating the firmware.\n" +
                         "2. After pressing “OK”, the operation can not be cancelled.";
            // Only an explicit No stops here.
            DialogResult dlgResult = Program.ShowMessageBox(MainForm.Instance, msg, "MivoZa Firmware Update", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dlgResult == DialogResult.No)
            {
                return;
            }

            // Reset USB Connection.
            MainForm.Instance.ResetUSB();

            // Update Firmware.
            MivoZa.UpdateFWDlg dlg = new MivoZa.UpdateFWDlg();
            // OK means the dialog completed the update, so no reconnect is done.
            if (DialogResult.OK == dlg.ShowDialog())
            {
                return;
            }

            // Re-connect USB, if update fw failed or canceled.
            MainForm.Instance.ReconnectUSB();
        }
    }
}
