namespace Callator.Huiwu.Core.Const
{
    /// <summary>
    /// 常量(首版文件 using 此命名空间，尚无成员被引用)
    /// </summary>
    public static class Consts
    {
    }
}
