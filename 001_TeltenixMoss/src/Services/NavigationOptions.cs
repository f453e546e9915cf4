/*
 * Choices for how navigation treats the stack: default, root, none, or removing the current page.
 */
namespace Teltenix.Moss.Services
{
    public enum NavigationOptions
    {
        Default,
        NavigationRoot,
        DoNotNavigate,
        RemoveCurrentFromNavigationStack
    }
}
