using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Callator.Huiwu.Common
{
    /// <summary>
    /// The extra (second) screen.
    /// </summary>
    public static class ExpansionHelper
    {
        /// <summary>
        /// Places the window maximised on the second monitor (the primary one when there is only
        /// one). Left/Top/Width/Height are set in device-independent units, so the window's Width and
        /// Height are the screen's size.
        /// </summary>
        public static void ToExtensionMaxScreen(Window window)
        {
            var screen = Screen.AllScreens.FirstOrDefault(s => !s.Primary) ?? Screen.PrimaryScreen;
            double scale;
            using (var g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero)) scale = g.DpiX / 96.0;
            window.WindowState = WindowState.Normal;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.WindowStyle = WindowStyle.None;
            window.Left = screen.Bounds.Left / scale;
            window.Top = screen.Bounds.Top / scale;
            window.Width = screen.Bounds.Width / scale;
            window.Height = screen.Bounds.Height / scale;
            window.WindowState = WindowState.Maximized;
            window.ShowActivated = false; // the staff keep typing in the main window
        }
    }
}
