using System.Windows.Controls;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 登录: sets App.CurrentUser/UserId and opens the activity list; a refused login shows the
    /// server's message.
    /// </summary>
    public class VLogin : VBase
    {
        public string Account { get; set; }
        public string Password { get; set; }

        public ICommand LoginCommand { get; }

        public VLogin()
        {
            LoginCommand = new RelayCommand(() =>
            {
                var result = NewRestHelper.Instance.Login(Account.Trim(), Password);
                if (result.Status != 1 || result.Data == null)
                {
                    KMessageBox.Alert(result.Message, Element as KWindow, AlterIcon.Failed);
                    return;
                }
                App.CurrentUser = result.Data;
                App.UserId = result.Data.Id.ToString();
                SystemCommands.OpenWindow(new ActivityView());
            }, () => !string.IsNullOrWhiteSpace(Account) && !string.IsNullOrWhiteSpace(Password) &&
                     // A field failing its rule keeps its last valid value in the model, so the rules decide too.
                     !(Element is LoginView view && (Validation.GetHasError(view.AccountBox) || Validation.GetHasError(view.PasswordBox))));
        }
    }
}
