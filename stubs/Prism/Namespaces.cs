// Stand-in for Prism 6 (not served by NuGet here): namespaces that the program's files import but take no member from.

namespace Prism
{
    internal static class NamespaceMarker { }
}

namespace Prism.Ioc
{
    internal static class NamespaceMarker { }
}

namespace Prism.Services.Dialogs
{
    internal static class NamespaceMarker { }
}

namespace Prism.Mef.Regions
{
    internal static class NamespaceMarker { }
}
