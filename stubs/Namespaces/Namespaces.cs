// Outside namespaces the scripts import without using anything from them: MasterAudio (Dark Tonic), I2 Localization,
// Vectrosity, Full Inspector, SimpleJSON and Zoom's metrics collector. A namespace exists in an assembly only through
// a type, hence one internal marker in each.
namespace DarkTonic.MasterAudio { internal static class Marker { } }
namespace I2.Loc { internal static class Marker { } }
namespace Vectrosity { internal static class Marker { } }
namespace FullInspector { internal static class Marker { } }
namespace SimpleJSON { internal static class Marker { } }
namespace Zoom.MetricsCollector { internal static class Marker { } }
