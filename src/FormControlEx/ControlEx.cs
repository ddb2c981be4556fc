/*
 * Extension helpers: one gives a form the icon of the running executable, the other clamps a value
 * into a numeric box's range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FormControlEx {
    public static class ControlEx {
        public static void UpdateFormIcon(this Form form) {
            form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        public static void SafeSetValue(this NumericUpDown control, decimal value) {
            // Clamps first because the Value setter of NumericUpDown throws outside
            // Minimum..Maximum; with range 0..10, 15 becomes 10 and -3 becomes 0.
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }
    }
}
