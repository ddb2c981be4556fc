/*
 * Calls ISP.FirmwareUpdate.Update directly with temporary BIN files built by Bin and answers the
 * dialogs it raises. Update runs through Task.Run because it blocks on modal dialogs. Each test
 * waits for a dialog, answers it, and then requires the task to finish within 20 s. Results are
 * read back through the device's fw_main and fw_sub keys and the form's FWVersion.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RaltaNor.Tests
{
    // Job 5: firmware update from a BIN file, through ISP.FirmwareUpdate.Update as the About box
    // calls it. The stand-in device's F/W version is 3.4.
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// Lays out the ASCII header, then the main and sub version bytes, then 32 zero bytes. For
        /// example, Bin("DFS1", 3, 7) is 4 + 2 + 32 = 38 bytes. The byte casts keep only the low 8
        /// bits of the version numbers.
        /// </summary>
        internal static byte[] Bin(string header, int main, int sub)
        {
            return Encoding.ASCII.GetBytes(header).Concat(new byte[] { (byte)main, (byte)sub }).Concat(new byte[32]).ToArray();
        }

        private static string WriteBin(byte[] data)
        {
            // GetTempFileName creates an empty file under a unique name, and the image bytes then
            // overwrite it. The file is not deleted afterwards.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void CompatibleImageIsProgrammedAndReadBack()
        {
            using (App app = new App())
            {
                Task update = Task.Run(() => ISP.FirmwareUpdate.Update(WriteBin(Bin("DFS1", 3, 7))));
                Form warning = app.WaitForDialog("MessageBoxForm");
                // The warning shows 3.7, the two version bytes of the image. The colon in the
                // expected text is a full-width character and must stay as written.
                Assert.Contains("The selected Firmware Number is：3.7", App.MessageText(warning));
                app.Answer(warning, DialogResult.Yes);

                // After Yes, the progress dialog appears and closes by itself, so only the task is
                // awaited.
                app.WaitForDialog("UpdateFWDlg");
                Assert.True(update.Wait(20000));
                Assert.Equal("7", app.Device()["fw_sub"]);
                App.WaitFor(() => app.Form.FWVersion == "3.7");
                Assert.Contains("CONNECTED", app.Title);
            }
        }

        [Fact]
        public void RefusedImagesChangeNothing()
        {
            using (App app = new App())
            {
                // Each message pairs with the image of the same index: the first header is
                // refused, the second image's 4.0 does not match the device's main version 3, and
                // the third image is valid but sent while unplugged.
                string[] expected =
                {
                    "Wrong BIN File Information!",
                    "Error: the fw image (ver.4.0) is not compatible with this device (ver.3.4)",
                    "Error: device is not connected",
                };
                byte[][] images = { Bin("XYZ1", 3, 7), Bin("DFS1", 4, 0), Bin("DFS1", 3, 7) };
                for (int i = 0; i < images.Length; i++)
                {
                    // The device is unplugged only before the third image, so the first two are
                    // refused for their own reasons while the device is connected.
                    if (i == 2)
                    {
                        File.Move(app.DeviceFile, app.DeviceFile + ".unplugged");
                        App.WaitFor(() => app.Title.Contains("DISCONNECTED"));
                    }
                    string path = WriteBin(images[i]);
                    Task update = Task.Run(() => ISP.FirmwareUpdate.Update(path));
                    Form box = app.WaitForDialog("MessageBoxForm");
                    Assert.Equal(expected[i], App.MessageText(box));
                    app.Answer(box, DialogResult.OK);
                    Assert.True(update.Wait(20000));
                }
                // Plugging back in lets Device() read the file, which still holds 3 and 4 after
                // all three refusals.
                File.Move(app.DeviceFile + ".unplugged", app.DeviceFile);
                Assert.Equal("3", app.Device()["fw_main"]);
                Assert.Equal("4", app.Device()["fw_sub"]);
            }
        }
    }
}
