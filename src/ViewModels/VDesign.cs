/*
 * Offers a context-menu command that removes the clicked element from its Canvas parent.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.ViewModels
{
    public class VDesign : VBase
    {
        public ICommand RemoveCommand { get; }

        public ICommand FontSizeCommand { get; }

        public VDesign()
        {
            RemoveCommand = new RelayCommand<ContextMenu>(menu =>
            {
                // Only a ContentControl placement target is removed; any other target, or one with
                // no Canvas ancestor, leaves the layout unchanged.
                if (!(menu.PlacementTarget is ContentControl element))
                    return;
                var panelWrap = element.FindParent<Canvas>();
                panelWrap?.Children.Remove(element);
            });

            FontSizeCommand = new RelayCommand<double>(fontsize =>
             {

             });
        }
    }
}
