namespace Callator.Huiwu.Core.AppService
{
    /// <summary>
    /// 单例服务基类
    /// </summary>
    public abstract class BaseService<T> where T : BaseService<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}
