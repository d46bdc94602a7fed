/*
 * Exposes three commands for the message-notification page, each opening its own dialog. Every
 * execution creates a fresh dialog instance and shows it with a null owner and true as the second
 * argument, so no dialog object is reused between runs.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Views.Dialogs;

namespace Callator.Huiwu.ViewModels
{
    public class VMessageNotify : VBase
    {

        #region 按钮命令

        /// <summary>
        /// 消息通知设置
        /// </summary>
        public System.Windows.Input.ICommand MessageNotifySet { get; private set; }

        /// <summary>
        /// 添加接收人
        /// </summary>
        public System.Windows.Input.ICommand AddReceiverCommand { get; private set; }

        /// <summary>
        /// 定时播报
        /// </summary>
        public System.Windows.Input.ICommand TimingSeedMsgCommand { get; private set; }
        #endregion



        public VMessageNotify()
        {
            // The view model keeps no fields of its own, so nothing entered in these dialogs is
            // stored here.
            MessageNotifySet = new RelayCommand(() =>
            {
                var dialog = new MessageNotifySetDialog();
                dialog.Show(null, true);
            });

            AddReceiverCommand = new RelayCommand(() =>
            {
                var dialog = new AddReceiverDialog();
                dialog.Show(null, true);
            });

            TimingSeedMsgCommand = new RelayCommand(() =>
            {
                var dialog = new TimingSeedMsgDialog();
                dialog.Show(null, true);
            });
        }
    }
}
