// Stands in for DevExpress: namespaces the client imports without using any type from them.
// A namespace exists in an assembly only through a type, so each gets one internal marker.
namespace DevExpress.Accessibility { internal static class NamespaceMarker { } }
namespace DevExpress.LookAndFeel.Drawing { internal static class NamespaceMarker { } }
namespace DevExpress.Utils.Paint { internal static class NamespaceMarker { } }
namespace DevExpress.XtraGrid { internal static class NamespaceMarker { } }
namespace DevExpress.XtraGrid.Columns { internal static class NamespaceMarker { } }
namespace DevExpress.XtraGrid.Views.Grid { internal static class NamespaceMarker { } }
namespace DevExpress.XtraGrid.Views.Grid.ViewInfo { internal static class NamespaceMarker { } }
