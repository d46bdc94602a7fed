/*
 * Four registration steps numbered 1 to 4, from SearchGuest to Finish, so a default value of 0
 * names no step.
 */
namespace Callator.Huiwu.Face.ViewModels
{
    public enum RegisterStepEnum
    {
        SearchGuest = 1,
        Picture = 2,
        WaitConfirm = 3,
        Finish = 4
    }
}
