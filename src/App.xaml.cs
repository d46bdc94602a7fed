using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Logging;

namespace Callator.Huiwu
{
    /// <summary>
    /// 程序入口: the session's static state. Starts on the login window (StartupUri).
    /// </summary>
    public partial class App : Application
    {
        #region 会话状态

        /// <summary>登录用户 (set by the login window)</summary>
        public static UserInfoDto CurrentUser { get; set; }
        public static string UserId { get; set; }
        /// <summary>当前活动 (set by the activity list)</summary>
        public static ActivityDto Meeting { get; set; }
        public static string MeetingId => Meeting?.Id;
        public static SignInMode SignMode { get; set; }
        /// <summary>当前签到点 (set when the point is chosen in the main window)</summary>
        public static SignPointDto SignPoint { get; set; }
        public static AttachedItemsDto AttachItems { get; set; }
        public static List<FieldsRequest> FieldList { get; set; }
        /// <summary>Excel 导入所选的组别/票种</summary>
        public static AdvancedSearchDto UpExcelGroup { get; set; }

        public static bool HasExpansion { get; set; }
        public static bool IsAutoSign { get; set; }
        public static bool IsAutoPrint { get; set; }
        public static bool IsReSign { get; set; }
        public static bool IsHiddeShortKey { get; set; }
        /// <summary>服务器有更新的版本 (checked at start)</summary>
        public static bool HasUpgrade { get; set; }

        /// <summary>人脸 SDK 的 APPID / SDKKEY (from the settings; left empty, no key is made)</summary>
        public static string Face_APPID => ConfigHelper.Read<string>("face_appid");
        public static string Face_FDKKEY => ConfigHelper.Read<string>("face_sdkkey");

        public static ILogger Logger { get; } = LogManager.Logger<App>();

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CheckUpgrade();
        }

        /// <summary>
        /// 检测是否有最新版本: sets HasUpgrade and returns the server's newest version (null when unknown)
        /// </summary>
        public static string CheckUpgrade()
        {
            try
            {
                var newest = NewRestHelper.Instance.GetNewestVersion()?.Version;
                HasUpgrade = Version.TryParse(newest, out var v) && v > Assembly.GetExecutingAssembly().GetName().Version;
                return newest;
            }
            catch (Exception ex)
            {
                Logger.Error("版本检测失败", ex);
                return null;
            }
        }

        /// <summary>
        /// Time-outs and network failures that reach the dispatcher become an alert, not a crash.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // A page loaded by URI wraps its constructor's exception in XamlParseException/TargetInvocationException.
            var ex = e.Exception;
            while ((ex is TargetInvocationException || ex is System.Windows.Markup.XamlParseException) && ex.InnerException != null) ex = ex.InnerException;
            Logger.Error(ex.Message, ex);
            if (ex is WebOutTimeException || ex is NetErrorException)
            {
                e.Handled = true;
                KMessageBox.Alert(ex.Message, null, AlterIcon.Failed);
            }
        }
    }
}
