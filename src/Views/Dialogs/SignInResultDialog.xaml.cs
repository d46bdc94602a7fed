/*
 * Sign-in result dialog. It binds a model built from the result, title, message and timer flag.
 */
using Callator.Huiwu.Common;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SignInResultDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SignInResultDialog : KDialog
    {
        public SignInResultDialog(GlobleEnums.SignResult result,string titletxt,string msg,bool istimer=false)
        {
            InitializeComponent();

            // All four arguments, including istimer (false by default), are handed to the model
            // unchanged.
            this.InitModel(new VSignInResultDialog(result,titletxt, msg, istimer));
        }
    }
}
