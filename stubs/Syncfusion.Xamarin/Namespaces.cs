// Stand-in for Syncfusion namespaces the app only imports (Buttons, Pickers, Compression): no member is used.
namespace Syncfusion.XForms.Buttons
{
    internal static class ImportedOnly
    {
    }
}

namespace Syncfusion.XForms.Pickers
{
    internal static class ImportedOnly
    {
    }
}

namespace Syncfusion.Compression
{
    internal static class ImportedOnly
    {
    }
}
