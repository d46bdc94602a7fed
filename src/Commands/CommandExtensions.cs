using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Commands
{
    public static class CommandExtensions
    {
        /// <summary>
        /// 执行命令 (only when it can execute)
        /// </summary>
        public static void ExecuteCommand(this ICommand command, object parameter = null)
        {
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }

        /// <summary>
        /// 查找视觉树上最近的 T 类型父元素 (null when none)
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T)) parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// 绑定视图模型: sets the model's Element and the element's DataContext. The model is cleaned
        /// up when the element goes: KPage on Unloaded, KWindow on Closed (they do it themselves),
        /// other windows on Closed, other elements on Unloaded.
        /// </summary>
        public static void InitModel<T>(this FrameworkElement element, T model) where T : VBase
        {
            model.Element = element;
            element.DataContext = model;
            if (element is KPage || element is KWindow) return;
            if (element is Window window) window.Closed += (s, e) => model.Cleanup();
            else element.Unloaded += (s, e) => model.Cleanup();
        }
    }
}
