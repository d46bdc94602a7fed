/*
 * Sign-in page that runs a VSignIn search when Return is pressed in a text box. As the page
 * resizes, it sizes its Viewbox to the largest box with the 843:613 design ratio. After a search
 * the box is always emptied, re-enabled and focused, even when the search throws.
 */
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.Commands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// SignIn.xaml 的交互逻辑
    /// </summary>
    public partial class SignIn : KPage
    {        
        //创建初始大小
        private readonly Size _size = new Size(843, 613);
        private readonly VSignIn _model;

        public SignIn()
        {
            InitializeComponent();

            _model = new VSignIn();
            this.InitModel<VSignIn>(_model);
        }

        private void EnterClick(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                // Disabled while the search runs so the box takes no more input mid-search.
                txt.IsEnabled = false;
                try
                {
                    _model.SearchCommand.ExecuteCommand(); // only when it can run (keyword of 4 or more)
                }
                finally
                {
                    // After each search, a failed one too, the box is emptied, re-enabled and
                    // refocused, so the next keyword can be typed straight away.
                    txt.Text = "";
                    txt.IsEnabled = true;
                    txt.Focus();
                }
            }
        }

        //大小改变事件
        private void KPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top 50 units of height are left out of the space the Viewbox may fill.
            int heightShow = 50;
            double sizeH = e.NewSize.Height - heightShow;
            double sizeW = e.NewSize.Width;
            // Computes two fits at the 843:613 ratio: the height matching the full width, and the
            // width matching the full usable height.
            double fittedHeight = sizeW * _size.Height / _size.Width;
            double setWidth = sizeW;
            double setHeight = sizeH;
            double fittedWidth = sizeH * _size.Width / _size.Height;
            // If the full-width fit is too tall, height is the limit. For example, at 1000x700 the
            // usable height is 650 and the fitted height is 727.2, so the Viewbox becomes 893.9
            // wide and 650 high. Otherwise it takes the full width.
            if (fittedHeight > setHeight)
            {
                this.Viewbox1.Width = fittedWidth;
                this.Viewbox1.Height = setHeight;
            }
            else
            {
                this.Viewbox1.Width = setWidth;
                this.Viewbox1.Height = fittedHeight;
            }
        }
    }
}
