/*
 * Edits one enrollment through a VEditEnroll model and shows Enter/Esc shortcut hints. Two
 * text-input filters limit what the fields accept. ShowToast picks an icon for the message kind
 * and replays the "showToast" storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.ViewModels.Dialogs;
using System;
using System.Text.RegularExpressions;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// EditEnrollDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditEnrollDialog : KDialog
    {
        /// <summary>
        /// Looked up from resources on the first toast and reused for later ones.
        /// </summary>
        private Storyboard story;
        public EditEnrollDialog(string enrollId)
        {
            InitializeComponent();
            this.InitModel(new VEditEnroll(enrollId));
            this.ShortKeyText = "\"确认\"请按 Enter,\"取消\"请按 Esc";
        }

        private void AddGuestNameText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing only hides the error panel; its text stays.
            ErrorPanel.Visibility = Visibility.Hidden;
        }
        private void tb_PreviewTextInput1(object sender, TextCompositionEventArgs e)
        {
            // Only the start of the typed text is checked: input that begins with a non-digit is
            // blocked. For example, "a1" is rejected, while "1a" passes because the pattern needs
            // a non-digit at position 0.
            Regex re = new Regex("^[^0-9]+");   //只能输入数值
            e.Handled = re.IsMatch(e.Text);
        }
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same rule, but x or X may also come first: "X" passes, while "-" is blocked.
            Regex re = new Regex("^[^0-9xX]+");   //只能输入数值和x
            e.Handled = re.IsMatch(e.Text);
        }
        //显示提示窗体
        public void ShowToast(ToastMessage dto)
        {
            if (story == null)
            {
                story = (Storyboard)FindResource("showToast");
                story.Stop(this);
            }
            var imagePath = "";
            switch (dto.Icon)
            {
                case AlterIcon.Success:
                    imagePath = "/Callator.Huiwu;component/Contents/Dialog/成功小.png";
                    break;
                case AlterIcon.Failed:
                    imagePath = "/Callator.Huiwu;component/Contents/Dialog/未检索.png";
                    break;

                case AlterIcon.Alarm:
                    imagePath = "/Callator.Huiwu;component/Contents/Dialog/提示.png";
                    break;
            }
            // Stopping first makes a toast that is already showing start again from the beginning
            // with the new content.
            story.Stop(this);
            toastimg.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            toasttext.Text = dto.Message;
            story.Begin(this);
        }
    }
}
