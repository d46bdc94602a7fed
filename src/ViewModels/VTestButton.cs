/*
 * View model with a single TestCommand whose action does nothing when run.
 */
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.ViewModels
{
    public class VTestButton : VBase
    {
        public VTestButton()
        {
            TestCommand = new RelayCommand(() =>
            {
            });
        }

        public ICommand TestCommand { get; }
    }
}
