/*
 * Shows enrolled guests in a grid bound to a VParticipants model, where rows can be checked. The
 * header checkbox sets every row on the current page, and a click on a row toggles that row unless
 * it landed on a button or checkbox. On load, columns are hidden according to the app's sign-in
 * mode and attached options. Changing pages clears all checks before the model fetches the new
 * page, and Return in the search box runs the model's search.
 */
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// 嘉宾信息页
    /// </summary>
    public partial class Participants : KPage
    {
        /// <summary>
        /// Kept in a field so the handlers below use the same instance that was given to InitModel.
        /// </summary>
        private readonly VParticipants _model;
        public Participants()
        {
            InitializeComponent();

            _model = new VParticipants();
            this.InitModel(_model);

            ChkAll.Click += (s, e) =>
            {
                // A null IsChecked (indeterminate) counts as unchecked, so every row on the
                // current page is cleared in that case.
                bool isChecked = ChkAll.IsChecked != null && ChkAll.IsChecked.Value;
                foreach (EnrollShowDto enroll in _model.EnrollShowData)
                {
                    enroll.IsChecked = isChecked;
                }
            };

            // Handled events too: the grid's cells mark MouseLeftButtonDown handled.
            UserList.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
            {
                // Clicks on a button or checkbox (or inside one) are left to that control, so they
                // are not toggled twice.
                if ((e.OriginalSource is KButton || e.OriginalSource is CheckBox) || (e.OriginalSource as FrameworkElement)?.FindParent<ButtonBase>() != null ||
                e.LeftButton != MouseButtonState.Pressed) return;

                // The click source is usually an element inside a cell, so the code walks up to
                // the owning row to reach its bound EnrollShowDto. Clicks outside any row, or on a
                // row bound to something else, change nothing.
                DataGridRow row = (e.OriginalSource as FrameworkElement)?.FindParent<DataGridRow>();
                EnrollShowDto enroll = row?.DataContext as EnrollShowDto;
                if (enroll == null) return;

                // Each qualifying click flips the row's state, so a second click on the same row
                // unchecks it.
                enroll.IsChecked = !enroll.IsChecked;
            }), true);

            Loaded += Participants_Loaded;
        }

        /// <summary>
        /// Runs on Loaded and reads the App settings at that moment. Each column stays visible
        /// unless its condition hides it. For example, in Rfid mode the face and QR columns are
        /// hidden and the bind-state column stays.
        /// </summary>
        private void Participants_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.AttachItems.Is_Identity)
            {
                GridColIDCard.Visibility = Visibility.Collapsed;
            }

            if (App.SignMode != SignInMode.Face)
            {
                GridColFace.Visibility = Visibility.Collapsed;
            }

            if (App.SignMode != SignInMode.Rfid)
            {
                GridColBindSt.Visibility = Visibility.Collapsed;
                // With the bind-state column gone, the buttons column is given a minimum width of
                // 110.
                this.GridColBtns.MinWidth = 110;
            }

            if (App.SignMode != SignInMode.Normal)
                this.GridColQr.Visibility = Visibility.Collapsed;

            if (!App.AttachItems.Is_SaleTicket)
            {
                this.GridColTicket.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 分页组件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void PageHelper_OnPageChanged(object sender, PageChangedEventArgs args)
        {
            // The rows of the page being left are unchecked and the header box is reset before the
            // model loads the new page, so no checks carry over.
            this.ChkAll.IsChecked = false;
            if (_model.EnrollShowData != null)
            {
                foreach (EnrollShowDto enrollShow in _model.EnrollShowData)
                {
                    enrollShow.IsChecked = false;
                }
            }
            _model.PageChangeCommand.Execute(args);
        }

        private void EnterClick(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                // Return runs the search on the model's current state; other keys are left to
                // normal typing.
                _model.SearchEnrollCommand.Execute(null);
            }
        }
    }
}
