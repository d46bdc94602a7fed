/*
 * Backs a form for creating an activity. When SubmitNewAddActivity runs, the bound ActivityDto is
 * sent to the server through NewRestHelper, and the dialog closes only when the call succeeds.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;

namespace Callator.Huiwu.ViewModels
{
    public class VAddActivity : VBase
    {
        private ActivityDto _activityDto;

        #region 按钮命令

        public System.Windows.Input.ICommand SubmitNewAddActivity { get; private set; }

        #endregion

        #region 属性通知
        public ActivityDto ActivityDto
        {
            get { return _activityDto; }
            set
            {
                _activityDto = value;
                OnPropertyChanged(() => ActivityDto);
            }
        }

        #endregion

        public VAddActivity()
        {
            // Both dates start at today, so the form never opens with empty date fields.
            ActivityDto = new ActivityDto { Begin_Date = System.DateTime.Today, End_Date = System.DateTime.Today };

            SubmitNewAddActivity = new RelayCommand(SubmitNewAddActivityForm);
        }

        private void SubmitNewAddActivityForm()
        {
            var result = NewRestHelper.Instance.AddMeeting(this.ActivityDto);
            // Any status other than 1 counts as failure. The server's message is shown and the
            // dialog stays open, so the user can correct the input and submit again.
            if (result.Status != 1)
            {
                KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
                return;
            }
            KDialog.CloseDialog(false);
            KMessageBox.Alert("操作成功", null, AlterIcon.Success);
        }
    }
}
