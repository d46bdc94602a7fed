/*
 * Runs the second step of a participant Excel import: UpLoadExcelNextCommand sends the meeting id
 * and ExcelCach.CacheKey to the server check. It can execute only while isCheckOk is true, so
 * ExcelCach and that flag must be set first. On status 1 it clears both, resets the file-path
 * prompt and sends a success toast to VMain. Otherwise it alerts with the server message.
 */
using System.Data;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    public class VImportParticipants : VBase
    {
        private DataTable _excelDataTableData;
        private System.Collections.Generic.List<ConfirmImportDto> _columnList;
        public ExcelCheckCach ExcelCach;

        public ICommand UpLoadExcelNextCommand { get; }
        public ICommand SubmitImportCommand { get; }

        public DataTable ExcelDataTableData
        {
            get
            {
                return _excelDataTableData;
            }
            set
            {
                _excelDataTableData = value;
            }
        }

        public System.Collections.Generic.List<Enroll_Col_Use> ColUse { get; set; }

        public System.Collections.Generic.List<ConfirmImportDto> ColumnList
        {
            get
            {
                return _columnList;
            }
            set
            {
                _columnList = value;
                this.OnPropertyChanged(() => ColumnList);
            }
        }

        public bool isCheckOk = false;

        public VImportParticipants(int initFlag=0)
        {
            UpLoadExcelNextCommand = new RelayCommand(() =>
            {
                //点击下一步，发送上传excel后台检测数据
                var result = NewRestHelper.Instance.UpLoadExcelCheck(App.MeetingId, ExcelCach.CacheKey);
                if (result.Status == 1)
                {
                    // The record count is read here because ExcelCach is set to null two lines
                    // below.
                    string reccord = "上传["+ExcelCach.CountMsg+"]条记录!";
                    ExcelCach = null;
                    // Clearing isCheckOk disables the command again until the flag is set once
                    // more.
                    isCheckOk = false;
                    var txt = (Element as UploadParticipantsExcel)?.excelFilePath;
                    // The prompt text and its colour are reset only when Element is an
                    // UploadParticipantsExcel with its excelFilePath present.
                    if(txt!=null)
                    {
                        txt.Text = "请上传Excel文件";
                        txt.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#3F51B5"));
                    }
                    ToastMessage msg = new ToastMessage() { Icon = AlterIcon.Success, Message = "操作成功！"+ reccord };
                    MessengerInstance.Notify<ToastMessage, VMain>(msg, "showtoast");
                    return;
                }
                KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
            }, ()=> isCheckOk);
        }


    }
}
