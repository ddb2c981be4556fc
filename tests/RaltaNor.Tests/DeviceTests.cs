/*
 * Checks the main window against a device held as a key=value file at app.DeviceFile. The file's
 * presence decides the title's CONNECTED or DISCONNECTED state, its values fill the four setting
 * controls, and the Update button writes them back into it. Each test owns an App in a using
 * block, reads controls through OnUi and polls with WaitFor, because a file change shows up in the
 * window only some time later.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RaltaNor.Tests
{
    // Jobs 1 to 4: start, device connect/disconnect, write settings, About box.
    public class DeviceTests
    {
        [Fact]
        public void ConnectShowsTheDeviceAndUnplugShowsDisconnected()
        {
            using (App app = new App())
            {
                // With the device file present at start, the title joins the product name, the
                // state and a further field after four spaces, and each control shows the value
                // read from the device.
                Assert.Equal("MivoZa DFS100 (Device CONNECTED)    DFS100-0001234", app.Title);
                Assert.Equal("VF", app.OnUi(() => App.Find(app.Form, "comboDefaultPattern").Text));
                Assert.Equal(200m, app.OnUi(() => ((NumericUpDown)App.Find(app.Form, "numJouleThreshold")).Value));
                Assert.True(app.OnUi(() => ((CheckBox)App.Find(app.Form, "checkCircleMode")).Checked));
                Assert.Equal(300m, app.OnUi(() => ((NumericUpDown)App.Find(app.Form, "numAutoOff")).Value));
                Assert.Equal("3.4", app.Form.FWVersion);

                // Renaming rather than deleting unplugs the device but keeps its content, so the
                // replug below can bring back the same device with one value edited.
                File.Move(app.DeviceFile, app.DeviceFile + ".unplugged");
                // Once disconnected, the title loses the trailing field and FWVersion is cleared
                // to an empty string, not left at the last value.
                App.WaitFor(() => app.Title == "MivoZa DFS100 (Device DISCONNECTED)");
                Assert.Equal("", app.Form.FWVersion);

                // A device whose auto-off lies outside the control's 180 to 600 s still connects.
                File.WriteAllText(app.DeviceFile + ".unplugged", File.ReadAllText(app.DeviceFile + ".unplugged").Replace("auto_off=300", "auto_off=100"));
                // Moving the edited file back is the replug. numAutoOff then reads 180, so an
                // auto_off of 100 is raised to the control's minimum.
                File.Move(app.DeviceFile + ".unplugged", app.DeviceFile);
                App.WaitFor(() => app.Title.Contains("(Device CONNECTED)"));
                Assert.Equal(180m, app.OnUi(() => ((NumericUpDown)App.Find(app.Form, "numAutoOff")).Value));
            }
        }

        [Fact]
        public void UpdateWritesTheFourSettingsToTheDevice()
        {
            using (App app = new App())
            {
                // All four edits and the click run in one UI-thread delegate, so the click writes
                // the values set just before it.
                app.OnUi(() =>
                {
                    ((ComboBox)App.Find(app.Form, "comboDefaultPattern")).SelectedIndex = 2;
                    ((NumericUpDown)App.Find(app.Form, "numJouleThreshold")).Value = 150;
                    ((CheckBox)App.Find(app.Form, "checkCircleMode")).Checked = false;
                    ((NumericUpDown)App.Find(app.Form, "numAutoOff")).Value = 420;
                    ((Button)App.Find(app.Form, "btnUpdate")).PerformClick();
                });

                // SelectedIndex 2 is stored as "2", the unchecked circle mode as "0", and the two
                // numbers as their decimal text.
                Assert.Equal("2", app.Device()["pattern"]);
                Assert.Equal("150", app.Device()["joule"]);
                Assert.Equal("0", app.Device()["circle"]);
                Assert.Equal("420", app.Device()["auto_off"]);
            }
        }

        [Fact]
        public void EveryRefusedWriteShowsItsOwnError()
        {
            // plugged: false starts with no device file, so every write has to be refused.
            using (App app = new App(plugged: false))
            {
                Assert.Equal("MivoZa DFS100 (Device DISCONNECTED)", app.Title);
                // BeginInvoke is used instead of OnUi because the click blocks in modal message
                // boxes, and a synchronous call would not return until they were answered.
                app.Form.BeginInvoke(new System.Action(() => ((Button)App.Find(app.Form, "btnUpdate")).PerformClick()));
                // The click tries all four settings in this order instead of stopping at the first
                // failure, and each box must get its OK before the next one appears.
                foreach (string setting in new[] { "default pattern", "joule threshold", "circle mode", "auto off" })
                {
                    Form box = app.WaitForDialog("MessageBoxForm");
                    Assert.Equal("Error: update failed (" + setting + ")", App.MessageText(box));
                    app.Answer(box, DialogResult.OK);
                }
                // Refused writes leave no device file behind.
                Assert.False(File.Exists(app.DeviceFile));
            }
        }

        [Fact]
        public void AboutBoxShowsTheDeviceVersionsOnlyWhileConnected()
        {
            using (App app = new App())
            {
                // System-menu command 1 opens the About box as a modal dialog, so the test waits
                // for it and then reads its labels.
                app.SendSysCommand(1);
                Form about = app.WaitForDialog("AboutBox");
                Assert.Equal("F/W Version: 3.4", app.OnUi(() => App.Find(about, "labelFWVersion").Text));
                Assert.Equal("H/W Version: 1.2", app.OnUi(() => App.Find(about, "labelHWVersion").Text));
                Assert.True(app.OnUi(() => App.Find(about, "buttonUpdateFW").Visible));
                Assert.Equal("MivoZa DFS100", app.OnUi(() => App.Find(about, "labelProductName").Text));
                Assert.Equal("Version: 1.0.0.0", app.OnUi(() => App.Find(about, "labelVersion").Text));
                app.Answer(about, DialogResult.Cancel);

                // The file is deleted here, not renamed, because no replug follows in this test.
                File.Delete(app.DeviceFile);
                App.WaitFor(() => app.Title.Contains("DISCONNECTED"));
                app.SendSysCommand(1);
                about = app.WaitForDialog("AboutBox");
                // While disconnected, the version labels and the update button are hidden rather
                // than shown empty.
                Assert.False(app.OnUi(() => App.Find(about, "labelFWVersion").Visible));
                Assert.False(app.OnUi(() => App.Find(about, "labelHWVersion").Visible));
                Assert.False(app.OnUi(() => App.Find(about, "buttonUpdateFW").Visible));
                app.Answer(about, DialogResult.Cancel);
            }
        }
    }
}
