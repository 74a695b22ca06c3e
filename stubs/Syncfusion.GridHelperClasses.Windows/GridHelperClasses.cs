// Stands in for Syncfusion.GridHelperClasses.Windows: the program imports the namespace Syncfusion.GridHelperClasses
// but uses none of its types, so the namespace alone is provided.
namespace Syncfusion.GridHelperClasses
{
    internal static class NamespaceAnchor { }
}
