/*
 * Static helpers with no shared state: two build folder paths ending in a backslash, one compares
 * dotted version strings part by part, and one builds a rounded-rectangle GraphicsPath.
 */
using System.IO;
using System.Reflection;
using System;

namespace MivoZa {
    public class Utils {
        /// <summary>
        /// Returns the entry assembly's folder with a trailing backslash, so a file name can be
        /// appended directly.
        /// </summary>
        public static string WorkingDirectory() {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\";
        }

        public static string DataFolder() {
            return Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\MivoZa\\DFS360\\";
        }

        /// <summary>
        /// Returns 0 when equal, 1 when server is higher, and -1 when tool is higher or the part
        /// counts differ. Example: "1.10" against "1.9" ties on 1, then 10 &gt; 9 gives 1. An empty
        /// tool part counts as 0, but a non-numeric part makes int.Parse throw FormatException.
        /// </summary>
        public static int CheckVersion(string server, string tool) {
            if (string.Compare(server, tool) == 0) {
                return 0;
            }

            string[] serverComponents = server.Split('.');
            string[] toolComponents = tool.Split('.');

            if (serverComponents.Length != toolComponents.Length) {
                // revision unsupported
                return -1;
            }

            for (int i = 0; i < serverComponents.Length; i++) {
                int serverVal = int.Parse(serverComponents[i]);
                int toolVal = (string.IsNullOrEmpty(toolComponents[i])) ? 0 : int.Parse(toolComponents[i]);
                if (serverVal != toolVal) {
                    return (serverVal < toolVal) ? -1 : 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// A 2×radius square is moved to each corner clockwise, and the path joins the arcs with
        /// straight edges. Example: bounds 0,0,100,50 with radius 10 puts the arcs at x 0 and 80, y
        /// 0 and 30.
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath RoundedRect(System.Drawing.Rectangle bounds, int radius) {
            int diameter = radius * 2;
            System.Drawing.Size size = new System.Drawing.Size(diameter, diameter);
            System.Drawing.Rectangle arc = new System.Drawing.Rectangle(bounds.Location, size);

            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            if (radius == 0) {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc
            path.AddArc(arc, 180, 90);

            // top right arc
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

    }
}
