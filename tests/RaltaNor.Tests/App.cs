/*
 * Test fixtures that run the real program on its own STA thread against a device file and a local
 * HTTP update server, driving it from the test thread. App sets DFS100_DEVICE, points the update
 * address at an unused loopback port unless an UpdateServer already changed it, invokes
 * Program.Main by reflection and waits for the main window; later reads of UI state go through
 * Invoke on MainForm. UpdateServer picks a free port, serves the files put into a temp folder, and
 * on disposal points the setting back at the unused port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RaltaNor;
using Xunit;

namespace RaltaNor.Tests
{
    // The program as a user starts it: Program.Main on its own UI thread, with the stand-in device
    // plugged in from a copy of stubs/device.txt, or unplugged. The test answers its dialogs.
    internal sealed class App : IDisposable
    {
        /// <summary>
        /// A random temp name per App keeps each test's device state apart.
        /// </summary>
        public readonly string DeviceFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Thread ui;
        private readonly DateTime started = DateTime.Now;

        public App(bool plugged = true)
        {
            // Unplugged leaves the file absent while the variable still names it, so creating the
            // file later plugs the device in.
            if (plugged)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt"), DeviceFile);
            Environment.SetEnvironmentVariable("DFS100_DEVICE", DeviceFile);
            // A running UpdateServer's address is kept; otherwise port 1 on loopback makes every
            // update read fail.
            if (!RaltaNor.Properties.Settings.Default.UpdateServerUrl.StartsWith("http://127.0.0.1:"))
                UpdateServer.PointAt("http://127.0.0.1:1/");

            // The old instance is captured so the wait sees the new program's form, not one left
            // by an earlier test.
            MainForm previous = MainForm.Instance;
            // Main is non-public and static and is called with no arguments.
            ui = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            // Windows Forms needs a single-threaded apartment for its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The constructor returns only once the title contains "(Device "; otherwise WaitFor
            // fails the test after 20 seconds.
            WaitFor(() => MainForm.Instance != previous && MainForm.Instance.IsHandleCreated && Title.Contains("(Device "));
        }

        public MainForm Form
        {
            get { return MainForm.Instance; }
        }

        public string Title
        {
            get { return OnUi(() => Form.Text); }
        }

        public T OnUi<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void OnUi(Action a)
        {
            Form.Invoke(a);
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Polls every 50 ms and fails with "timed out" once the deadline has passed; a
            // condition already true returns at once.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public Dictionary<string, string> Device()
        {
            // Expects every line to be key=value with unique keys: a line without '=' makes kv[1]
            // throw and a repeated key makes ToDictionary throw.
            return File.ReadAllLines(DeviceFile).Select(l => l.Split('=')).ToDictionary(kv => kv[0], kv => kv[1]);
        }

        // A WM_SYSCOMMAND message with the system menu item's id, as Windows sends it to MainForm.
        public void SendSysCommand(int id)
        {
            // BeginInvoke lets the test thread go on; if the command opens a modal dialog, Invoke
            // would not return until it closed.
            Form.BeginInvoke(new Action(() =>
            {
                Message m = Message.Create(Form.Handle, Win32Ex.WindowAPI.WM_SYSCOMMAND, (IntPtr)id, IntPtr.Zero);
                // WndProc is protected, so it is called by reflection with the built message,
                // whose wParam carries the id.
                typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { m });
            }));
        }

        // The next dialog shown over the main window whose type name is typeName (a message box is
        // a "MessageBoxForm"); with none shown in time, the test fails.
        public Form WaitForDialog(string typeName, int seconds = 20)
        {
            Form dialog = null;
            // The assignment inside the condition keeps the form found on the poll that succeeds.
            WaitFor(() => (dialog = OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == typeName))) != null, seconds);
            return dialog;
        }

        public bool DialogShown(string typeName)
        {
            return OnUi(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.GetType().Name == typeName));
        }

        public static string MessageText(Form box)
        {
            // Reads the non-public field msgbox_text; a form without it makes GetField return null
            // and GetValue throw.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        public static Control Find(Form form, string name)
        {
            // The search includes nested controls; no match makes [0] throw.
            return form.Controls.Find(name, true)[0];
        }

        public void Answer(Form dialog, DialogResult result)
        {
            // Setting DialogResult closes the modal dialog; the wait then holds until it is
            // hidden, so the next step sees the program carry on.
            OnUi(() => dialog.DialogResult = result);
            WaitFor(() => !OnUi(() => dialog.Visible));
        }

        // The program is closed once its tool update check, 5 s after start, has run.
        public void Dispose()
        {
            // Started 2 s ago this sleeps 3.5 s; started 6 s ago it does not sleep.
            Thread.Sleep(Math.Max(0, (int)(started.AddSeconds(5.5) - DateTime.Now).TotalMilliseconds));
            Form.BeginInvoke(new Action(Form.Close));
            // Waits at most 20 s for the UI thread, then deletes the device file whether or not
            // the thread has ended.
            ui.Join(20000);
            File.Delete(DeviceFile);
        }
    }

    // The update server: an HttpListener on 127.0.0.1 serving the files that the test puts, with
    // the program's update server setting pointed at it.
    internal sealed class UpdateServer : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly HttpListener listener = new HttpListener();

        public UpdateServer()
        {
            // Port 0 lets the system pick a free port, which is released and then given to the
            // HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            listener.Prefixes.Add(url);
            listener.Start();
            Thread serve = new Thread(Serve);
            serve.IsBackground = true;
            serve.Start();
            PointAt(url);
        }

        public static void PointAt(string url)
        {
            // The property has no setter, so the indexer is written; the program reads the same
            // Settings.Default in this process.
            RaltaNor.Properties.Settings.Default["UpdateServerUrl"] = url;
        }

        public void Put(string path, string text)
        {
            Put(path, System.Text.Encoding.ASCII.GetBytes(text));
        }

        public void Put(string path, byte[] data)
        {
            string file = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // The URL path maps under root, so "/FW/update.txt" serves root/FW/update.txt.
                    string file = Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    // Close sends the response; a missing file gives 404 with an empty body.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which ends Serve.
            listener.Close();
            // Points back at port 1 so later Apps with no server still see failing reads.
            PointAt("http://127.0.0.1:1/");
            Directory.Delete(root, true);
        }
    }
}
