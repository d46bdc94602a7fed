/*
 * Signer-settings page backed by a VSignerSetting model. Page changes from the pager and Return in
 * the search box are forwarded to the model's commands.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// 签到人设置页面
    /// </summary>
    public partial class SignerSetting : KPage
    {        

        private VSignerSetting _model;

        public SignerSetting()
        {
            InitializeComponent();
            _model = new VSignerSetting();
            this.InitModel<VSignerSetting>(_model);            
        }

        /// <summary>
        /// Uses DataContext rather than _model; if DataContext is not a VSignerSetting, the page
        /// change is ignored.
        /// </summary>
        private void PageHelper_OnPageChanged(object sender, PageChangedEventArgs args)
        {
            (this.DataContext as VSignerSetting)?.PageChangeCommand.Execute(args);
        }

        private void EnterClick(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                // The box is disabled for the synchronous search call and re-enabled afterwards,
                // and its text is kept.
                txt.IsEnabled = false;
                _model.SearchCommand.Execute(null);
                txt.IsEnabled = true;
            }
        }

    }
}
