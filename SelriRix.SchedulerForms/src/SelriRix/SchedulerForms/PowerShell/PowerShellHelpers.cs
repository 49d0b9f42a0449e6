/*
 * Maps a ConsoleColor to the System.Drawing.Color used when writing console-style output into a
 * Windows Forms control.
 */
using System;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;

namespace SelriRix.SchedulerForms.PowerShell
{
    public class PowerShellHelpers
    {
        public static Color ConvertColor(ConsoleColor consoleColor)
        {
            switch (consoleColor)
            {
                case ConsoleColor.Black: return Color.Black;
                case ConsoleColor.Blue: return Color.Blue;
                case ConsoleColor.Cyan: return Color.Cyan;
                case ConsoleColor.DarkBlue: return Color.DarkBlue;
                case ConsoleColor.DarkCyan: return Color.DarkCyan;
                case ConsoleColor.DarkGreen: return Color.DarkGreen;
                case ConsoleColor.DarkMagenta: return Color.DarkMagenta;
                case ConsoleColor.DarkRed: return Color.DarkRed;
                // DarkYellow has no separate colour here and is shown as plain Yellow.
                case ConsoleColor.DarkYellow: return Color.Yellow;
                // Console Gray maps to DarkGray.
                case ConsoleColor.Gray: return Color.DarkGray;
                case ConsoleColor.Green: return Color.Green;
                case ConsoleColor.Magenta: return Color.Magenta;
                case ConsoleColor.Red: return Color.Red;
                case ConsoleColor.White: return Color.White;
                case ConsoleColor.Yellow: return Color.Yellow;
                // Any colour not listed, such as ConsoleColor.DarkGray, also becomes DarkGray.
                default: return Color.DarkGray;
            }
        }
    }
}
