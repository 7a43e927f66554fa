// Stand-in for Calligraphy's Xamarin binding (custom fonts): the app imports the namespace and uses no
// type from it; a namespace with no type is not written to the assembly, so it holds one internal
// placeholder.
namespace Calligraphy
{
    internal static class __NamespacePlaceholder
    {
    }
}
