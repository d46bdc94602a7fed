/*
 * Three steps numbered from 0, so a default value equals SearchGuest.
 */
namespace Callator.Huiwu.ViewModels
{
    public enum WriteCardStep
    {
        SearchGuest = 0,
        BindCard = 1,
        Finish = 2
    }
}
