// Stand-in for the DFS100 device and its USB SDK (MivoZaSDK), which can't be had here.
//
// The device is a key=value text file whose path the environment variable DFS100_DEVICE gives:
// serial, hw_main, hw_sub, fw_main, fw_sub, pattern, joule, circle, auto_off. No file means no
// device is plugged in; creating or deleting the file plugs or unplugs it.
//
// The stand-in's BIN layout: the four bytes "DFS1", one byte main version, one byte sub version,
// then the image; 16 bytes to 1 MiB in all.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace MivoZaSDK
{
    public delegate void ConnectedCallback(bool connected);
    public delegate void UpdateFwProgressCallback(int percent);

    public struct MODEL_INFORMATION
    {
    }

    public struct HW_INFORMATION
    {
        public int HWMainVersion;
        public int HWSubVersion;
        public int FWMainVersion;
        public int FWSubVersion;
    }

    public static class DFS100
    {
        private static readonly object sync = new object();
        private static ConnectedCallback callback;
        private static int generation;
        private static byte[] image;

        private static string DeviceFile
        {
            get { return Environment.GetEnvironmentVariable("DFS100_DEVICE"); }
        }

        private static bool Plugged
        {
            get { return !string.IsNullOrEmpty(DeviceFile) && File.Exists(DeviceFile); }
        }

        public static void Init(ConnectedCallback cb)
        {
            int current;
            lock (sync)
            {
                callback = cb;
                current = ++generation;
            }
            Thread usb = new Thread(() => WatchUsb(current));
            usb.IsBackground = true;
            usb.Start();
        }

        public static void Free()
        {
            lock (sync)
            {
                callback = null;
                generation++;
            }
        }

        // The USB events: the plug state when Init is called, then each change, until Free or the
        // next Init.
        private static void WatchUsb(int current)
        {
            bool? reported = null;
            while (true)
            {
                lock (sync)
                {
                    if (current != generation)
                        return;
                    bool plugged = Plugged;
                    if (plugged != reported)
                    {
                        reported = plugged;
                        callback(plugged);
                    }
                }
                Thread.Sleep(200);
            }
        }

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(DeviceFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        private static bool Get(string key, out int value)
        {
            value = 0;
            string text;
            return Plugged && Read().TryGetValue(key, out text) && int.TryParse(text, out value);
        }

        private static bool Set(string key, int value, bool accepted)
        {
            lock (sync)
            {
                if (!accepted || !Plugged)
                    return false;
                Dictionary<string, string> values = Read();
                values[key] = value.ToString();
                File.WriteAllLines(DeviceFile, values.Select(v => v.Key + "=" + v.Value));
                return true;
            }
        }

        public static bool GetDeviceInformation(out MODEL_INFORMATION info)
        {
            info = new MODEL_INFORMATION();
            return Plugged;
        }

        public static bool GetHWInformation(out HW_INFORMATION info)
        {
            info = new HW_INFORMATION();
            return Get("hw_main", out info.HWMainVersion) && Get("hw_sub", out info.HWSubVersion)
                && Get("fw_main", out info.FWMainVersion) && Get("fw_sub", out info.FWSubVersion);
        }

        public static string GetSerialNumber()
        {
            string serial;
            return (Plugged && Read().TryGetValue("serial", out serial)) ? serial : "";
        }

        public static bool GetDefaultPattern(out int pattern) { return Get("pattern", out pattern); }
        public static bool GetJouleThreshold(out int joule) { return Get("joule", out joule); }
        public static bool GetCircleMode(out int mode) { return Get("circle", out mode); }
        public static bool GetAutoOffTime(out int seconds) { return Get("auto_off", out seconds); }

        public static bool SetDefaultPattern(int pattern) { return Set("pattern", pattern, pattern >= 0 && pattern <= 2); }
        public static bool SetJouleThreshold(int joule) { return Set("joule", joule, joule >= 40 && joule <= 360 && joule % 10 == 0); }
        public static bool SetCircleMode(int mode) { return Set("circle", mode, mode == 0 || mode == 1); }
        public static bool SetAutoOffTime(int seconds) { return Set("auto_off", seconds, seconds >= 180 && seconds <= 600); }

        // Loads a BIN file for UpdateFwProgramDevice: 0 with its versions, -1 when it can't be
        // opened, -3 when its size is out of bounds, -6 when its header is wrong.
        public static int UpdateFwLoadBinFile(string path, ref int mainVersion, ref int subVersion)
        {
            image = null;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return -1;
            }
            if (data.Length < 16 || data.Length > 1024 * 1024)
                return -3;
            if (Encoding.ASCII.GetString(data, 0, 4) != "DFS1")
                return -6;
            mainVersion = data[4];
            subVersion = data[5];
            image = data;
            return 0;
        }

        // Writes the loaded image to the device, as its boot loader does (Init is not needed):
        // 0 when done, -1 with no image loaded, -2 with no device.
        public static int UpdateFwProgramDevice(UpdateFwProgressCallback progress)
        {
            if (image == null)
                return -1;
            const int blocks = 20;
            for (int block = 0; block <= blocks; block++)
            {
                if (!Plugged)
                    return -2;
                progress(block * 100 / blocks);
                Thread.Sleep(50);
            }
            Set("fw_main", image[4], true);
            Set("fw_sub", image[5], true);
            image = null;
            return 0;
        }
    }
}
