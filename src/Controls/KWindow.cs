using System.Windows;
using System.Windows.Input;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 窗口基类: closes on SystemCommands.CloseWindowCommand and cleans its view model up when closed.
    /// </summary>
    public class KWindow : Window
    {
        public KWindow() : this(true)
        {
        }

        /// <param name="hasBorder">false: borderless window (the extra screen)</param>
        public KWindow(bool hasBorder)
        {
            if (!hasBorder)
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            CommandBindings.Add(new CommandBinding(Commands.SystemCommands.CloseWindowCommand, (s, e) => Close()));
            // Only a view model set on the window itself (InitModel) is cleaned up.
            Closed += (s, e) => (ReadLocalValue(DataContextProperty) as VBase)?.Cleanup();
        }
    }
}
