using System.Reflection;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 系统升级: the installed version and the newest one on the server
    /// </summary>
    public class VSystemUpgrade : VBase
    {
        public string CurrentVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string NewestVersion { get; }
        public bool HasUpgrade { get; }
        public string Tip => HasUpgrade ? "发现新版本，请联系管理员获取安装包升级" : "当前已是最新版本";

        public VSystemUpgrade()
        {
            NewestVersion = App.CheckUpgrade() ?? CurrentVersion;
            HasUpgrade = App.HasUpgrade;
        }
    }
}
