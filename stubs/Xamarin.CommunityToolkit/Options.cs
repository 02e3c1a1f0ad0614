// Stand-in for Xamarin.CommunityToolkit.UI.Views.Options (not served here): only the namespace is used (a using), so it holds no public type.
namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceHolder
    {
    }
}
