/*
 * Login window: attaches a VLogin model and copies the PasswordBox text into its Tag on every
 * change, because Password is not a dependency property and cannot be bound directly.
 */
using System.Windows;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑: the first window
    /// </summary>
    public partial class LoginView : KWindow
    {
        public LoginView()
        {
            InitializeComponent();
            this.InitModel(new VLogin());
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox.SetCurrentValue(TagProperty, PasswordBox.Password);
        }
    }
}
