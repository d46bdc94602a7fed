/*
 * Lets the user download an empty participant template and check an uploaded Excel file for the
 * current meeting. The column list is fetched on load; DownLoadExcel turns it into a header-only
 * table, writes it to a temp file and moves that file to the chosen location. UpExcel picks a file
 * and a group, then runs CheckExcel under a KProcess progress display. CheckExcel parses the
 * sheet, enforces a row limit and sends the file to the server check. On success it marks the view
 * model as checked and caches the server's data, changing controls only through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Messaging;
using Callator.Huiwu.Core.Models;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.ViewModels;
using Microsoft.Win32;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// UploadParticipantsExcel.xaml 的交互逻辑
    /// </summary>
    public partial class UploadParticipantsExcel
    {
        private readonly VImportParticipants _model;
        /// <summary>
        /// Filled in the Loaded handler; DownLoadExcel uses it directly, so the page must have
        /// loaded first.
        /// </summary>
        private List<NewEnroll_Col> colUseList;
        /// <summary>
        /// Set by UpExcel and null when the file dialog is cancelled; CheckExcel reads and opens it
        /// later.
        /// </summary>
        private string path;
        private string groupid="";

        public UploadParticipantsExcel()
        {
            InitializeComponent();
            _model = new VImportParticipants(0);
            this.InitModel<VImportParticipants>(_model);
            Loaded += UploadParticipantsExcel_Loaded;
        }

        private void UploadParticipantsExcel_Loaded(object sender, RoutedEventArgs e)
        {
            colUseList = NewRestHelper.Instance.ExcelDownLoad(App.MeetingId);
        }

        private void UpExcel(object sender, MouseButtonEventArgs e)
        {
            // The shared cached table, the label and the checked flag are reset before the
            // dialogs, so a cancelled pick also leaves the page unchecked.
            Application.Current.Properties["ExcelDataTableData"] = null;
            path = ExcelHelper.OpenExcelFileDialog();
            excelFilePath.Text = "请上传Excel文件";
            excelFilePath.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#3F51B5")));
            _model.isCheckOk = false;
            if (path == null)
            {
                return;
            }
            // CheckExcel later sends App.UpExcelGroup's GroupId and TicketId; cancelling this
            // dialog stops before any parsing.
            var win = new Views.Dialogs.SelectGroupDialog();
            var res = win.Show(null, true);
            if (res != true)
            {
                return;
            }
            KProcess.Start(CheckExcel, "开始读取文件...");
        }

        private void CheckExcel(KProcess process)
        {
            Thread.Sleep(500);
            process.Change(20, "正在解析表结构...");
            Result<DataTable> readResult = null;
            try
            {
                readResult = ExcelHelper.ImportExcelFile(path);
            }
            catch(Exception e)
            {
                DefaultLogger.Error(e.Message, e);
                // Parse exceptions are logged and turned into a failed result, so the failure
                // alert below handles them too.
                readResult = new Result<DataTable>(false, null, "表结构错误!", "");
            }
            if (!readResult.IsSuccess)
            {
                Dispatcher.Invoke(() =>
                {
                    KMessageBox.Alert("操作失败," + readResult.Msg, null, AlterIcon.Failed);
                });
            }
            else
            {
                // Rejects any table with more than 1001 rows, so 1001 rows pass and 1002 rows are
                // refused.
                if (readResult.Data.Rows.Count > 1001)
                {
                    Dispatcher.Invoke(() =>
                    {
                        KMessageBox.Alert("操作失败,单次导入行数不能超过1000行", null, AlterIcon.Failed);
                    });
                }
                else
                {
                    Thread.Sleep(500);
                    process.Change(60, "正在验证数据...");

                    string base64;
                    // The server receives the raw file bytes as Base64, not the parsed table.
                    using (var fileStream = new FileStream(path, FileMode.Open))
                    {
                        byte[] bytes = new byte[fileStream.Length];
                        fileStream.Read(bytes, 0, bytes.Length);
                        base64 = Convert.ToBase64String(bytes);
                    }
                    var checkResult = NewRestHelper.Instance.ExcelCheck(App.MeetingId, base64,App.UpExcelGroup.GroupId, App.UpExcelGroup.TicketId);
                    // Only status 1 counts as success; on failure the open dialog is closed with
                    // false before the server message is shown.
                    if (checkResult.Status != 1)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            KDialog.CloseDialog(false);
                            KMessageBox.Alert(checkResult.Message, null, AlterIcon.Failed);
                        });
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // Shows only the file name by taking the part after the last
                            // backslash.
                            string[] names = path.Split('\\');
                            excelFilePath.Text = names[names.Length - 1];
                            excelFilePath.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#E34A4A")));
                            _model.isCheckOk = true;
                            _model.ExcelCach = checkResult.Data;
                        });
                        process.Change(100, "校验完成！");
                        Thread.Sleep(300);
                    }
                }
            }
        }

        private void DownLoadExcel(object sender, RoutedEventArgs e)
        {
            DataTable dt = new DataTable();
            colUseList.ForEach((n =>
            {
                dt.Columns.Add(n.Title);
            }));

            var appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var dataPath = appDirectory + "TempExcel";
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            var excelName =  App.Meeting.Meeting_Name + "_参会人员模板.xls";
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = excelName
            };
            if (dialog.ShowDialog() != true) 
                return;
            // The template is written into a TempExcel folder under the app directory first and
            // then moved over the user's chosen path, replacing any existing file.
            var fileName = Path.Combine(appDirectory + "TempExcel",excelName);
            ExcelHelper.WriteExcel(dt, fileName);
            try
            {
                if (File.Exists(dialog.FileName))
                {
                    File.Delete(dialog.FileName);
                }
                File.Move(fileName,dialog.FileName);
                var msg = new ToastMessage
                {
                    Icon = AlterIcon.Success,
                    Message = "下载Excel模板成功!"
                };
                Messenger.Default.Notify<ToastMessage, VMain>(msg,"showtoast");
            }
            catch (Exception ex)
            {
                DefaultLogger.Error(ex.Message, ex);
                KMessageBox.Alert("模板下载取消，文件已存在，且被使用中，无法被覆盖！", null, AlterIcon.Failed);
            }
        }
    }
}
