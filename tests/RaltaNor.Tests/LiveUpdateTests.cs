/*
 * Runs the firmware and tool live-update flows against an UpdateServer. The test puts files on the
 * server, such as an update.txt whose first line is the newest version and whose second line is
 * the file to fetch. Settings.Default.IgnoreVersionFW, IgnoreVersionAP and ToolLiveUpdate.Checked
 * are static and persist between tests, so each test sets them before starting an App. Because
 * nothing signals that an offer will never come, an absent dialog is checked only after a fixed
 * sleep.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LiveUpdate;
using RaltaNor.Properties;
using Xunit;

namespace RaltaNor.Tests
{
    // Jobs 6 to 8: firmware and tool live updates, Check for Updates. The stand-in device's F/W
    // version is 3.4, the tool's 1.0.0.0.
    public class LiveUpdateTests
    {
        /// <summary>
        /// Waiting for each state in turn makes the app see the disconnect before the reconnect,
        /// and the reconnect is what triggers the firmware offer.
        /// </summary>
        private static void Replug(App app)
        {
            File.Move(app.DeviceFile, app.DeviceFile + ".unplugged");
            App.WaitFor(() => app.Title.Contains("DISCONNECTED"));
            File.Move(app.DeviceFile + ".unplugged", app.DeviceFile);
            App.WaitFor(() => app.Title.Contains("(Device CONNECTED)"));
        }

        /// <summary>
        /// Says Yes to the firmware warning and then waits until the device file holds fw_sub=5, so
        /// this helper fits only the 3.5 image.
        /// </summary>
        private static void ProgramAfterWarning(App app)
        {
            app.Answer(app.WaitForDialog("MessageBoxForm"), DialogResult.Yes);
            App.WaitFor(() => File.ReadAllText(app.DeviceFile).Contains("fw_sub=5"));
        }

        [Fact]
        public void NewerFirmwareIsOfferedOnConnectUnlessIgnored()
        {
            // Cleared so that an ignore stored by another test cannot suppress the offer.
            Settings.Default.IgnoreVersionFW = "";
            using (UpdateServer server = new UpdateServer())
            using (App app = PutFirmware35(server))
            {
                Form confirm = app.WaitForDialog("LiveUpdateConfirmForm");
                Assert.Contains("(ver.3.5)", app.OnUi(() => App.Find(confirm, "labelText").Text));
                // Ticking the ignore box and answering No stores 3.5 as the ignored firmware
                // version.
                app.OnUi(() => ((CheckBox)App.Find(confirm, "checkIgnore")).Checked = true);
                app.Answer(confirm, DialogResult.No);
                Assert.Equal("3.5", Settings.Default.IgnoreVersionFW);

                Replug(app);
                // Two seconds give the app time to make an offer, and none should come because 3.5
                // is ignored.
                Thread.Sleep(2000);
                Assert.False(app.DialogShown("LiveUpdateConfirmForm"));

                // With the ignore cleared, the next replug offers 3.5 again. Yes leads to the same
                // warning as a manual update.
                Settings.Default.IgnoreVersionFW = "";
                Replug(app);
                app.Answer(app.WaitForDialog("LiveUpdateConfirmForm"), DialogResult.Yes);
                ProgramAfterWarning(app);
            }
        }

        private static App PutFirmware35(UpdateServer server)
        {
            // The files are put on the server before the App starts, so the check made at connect
            // already finds version 3.5 and its image.
            server.Put("FW/V3px/update.txt", "3.5\nfw-3.5.bin\n");
            server.Put("FW/V3px/fw-3.5.bin", FirmwareUpdateTests.Bin("DFS1", 3, 5));
            return new App();
        }

        [Fact]
        public void NewerToolIsDownloadedAndOfferedAndNoStartsNothing()
        {
            // Reset so that the tool check is made at start; the Check for Updates test shows the
            // flag set to true after a check.
            ToolLiveUpdate.Checked = false;
            Settings.Default.IgnoreVersionAP = "";
            // A unique content marker lets the test pick the downloaded installer out of all the
            // temp .exe files. Single fails if none or several match.
            string marker = Guid.NewGuid().ToString();
            using (UpdateServer server = new UpdateServer())
            {
                server.Put("AP/1.0/update.txt", "1.1.0.0\nsetup.exe\n");
                server.Put("AP/1.0/setup.exe", marker);
                using (App app = new App())
                {
                    Form confirm = app.WaitForDialog("LiveUpdateConfirmForm");
                    Assert.Contains("(1.1.0.0)", app.OnUi(() => App.Find(confirm, "labelText").Text));
                    string installer = Directory.GetFiles(Path.GetTempPath(), "*.exe").Single(f => File.ReadAllText(f) == marker);
                    app.Answer(confirm, DialogResult.No);
                    // No deletes the downloaded installer, and the title staying CONNECTED shows
                    // the app kept running with no installer started.
                    App.WaitFor(() => !File.Exists(installer));
                    Thread.Sleep(500);
                    Assert.Contains("CONNECTED", app.Title);
                }

                // An update.txt with a version but no file name leads to no offer within 7 s.
                server.Put("AP/1.0/update.txt", "1.1.0.0\n");
                using (App app = new App())
                {
                    Thread.Sleep(7000);
                    Assert.False(app.DialogShown("LiveUpdateConfirmForm"));
                }
            }
            // Outside the server's using block, the server is gone, and the app still shows no
            // offer.
            using (App app = new App())
            {
                Thread.Sleep(7000);
                Assert.False(app.DialogShown("LiveUpdateConfirmForm"));
            }
        }

        [Fact]
        public void CheckForUpdatesShowsBothVersionsAndUpdatesTheFirmware()
        {
            // Ignoring 3.5 keeps the connect-time offer from appearing, yet Check for Updates
            // still lists 3.5 and can install it.
            Settings.Default.IgnoreVersionFW = "3.5";
            ToolLiveUpdate.Checked = false;
            using (UpdateServer server = new UpdateServer())
            using (App app = PutFirmware35(server))
            {
                server.Put("AP/1.0/update.txt", "1.1.0.0\nsetup.exe\n");
                // System-menu command 2 opens the check dialog. buttonUpdateFW becoming enabled
                // marks the firmware lookup as done before the labels are read.
                app.SendSysCommand(2);
                Form check = app.WaitForDialog("CheckUpdateForm");
                App.WaitFor(() => app.OnUi(() => App.Find(check, "buttonUpdateFW").Enabled));
                Assert.Equal("Installed: 1.0.0.0    Newest: 1.1.0.0", app.OnUi(() => App.Find(check, "labelToolVersion").Text));
                Assert.True(app.OnUi(() => App.Find(check, "buttonUpdateTool").Enabled));
                Assert.Equal("Installed: 3.4    Newest: 3.5", app.OnUi(() => App.Find(check, "labelFWVersion").Text));
                Assert.True(ToolLiveUpdate.Checked);

                app.OnUi(() => ((Button)App.Find(check, "buttonUpdateFW")).PerformClick());
                ProgramAfterWarning(app);
                // The downloaded fw-3.5.bin in the data folder is removed once it has been
                // programmed.
                App.WaitFor(() => !File.Exists(MivoZa.Utils.DataFolder() + "fw-3.5.bin"));
                app.Answer(check, DialogResult.Cancel);
            }
        }

        [Fact]
        public void CheckForUpdatesSaysWhenTheServerCannotBeReached()
        {
            // No UpdateServer runs here, so both lookups fail, both labels say so and both update
            // buttons stay disabled.
            using (App app = new App())
            {
                app.SendSysCommand(2);
                Form check = app.WaitForDialog("CheckUpdateForm");
                App.WaitFor(() => app.OnUi(() => App.Find(check, "labelFWVersion").Text).Contains("could not be reached"));
                Assert.Contains("could not be reached", app.OnUi(() => App.Find(check, "labelToolVersion").Text));
                Assert.False(app.OnUi(() => App.Find(check, "buttonUpdateTool").Enabled || App.Find(check, "buttonUpdateFW").Enabled));
                app.Answer(check, DialogResult.Cancel);
            }
        }
    }
}
