// Stand-in for DevComponents.DotNetBar: the sub-namespaces that files import with `using` but take no type from.
namespace DevComponents.DotNetBar.Controls { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Metro { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Metro.ColorTables { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Rendering { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Tabstrip { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Ribbon { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charts { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.SuperGrid { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.PlotTypes { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.Primitives { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.Styles { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.Types { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.Interactive { internal static class NamespaceMarker { } }
namespace DevComponents.DotNetBar.Charting.Gdi3D { internal static class NamespaceMarker { } }
