/*
 * Six step states numbered 1 to 6, so a default value of 0 names no member.
 */
namespace Callator.Huiwu.Face.ViewModels
{
    public enum SignStepEnum
    {
        空闲中=1,
        人脸检测=2,
        人脸识别=3,
        等待签到=4,
        人脸签到=5,
        签到被阻塞=6
    }
}
