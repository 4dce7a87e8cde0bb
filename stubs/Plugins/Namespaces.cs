// Stand-in for vendor namespaces that the game's files import with `using` but whose types the
// game no longer uses (Fabric Crashlytics, Prime31's P31 helpers, Ixnefen localization,
// spacepuppy, Lumberyard metrics). A using directive needs the namespace to exist, and a
// namespace is only visible from another assembly when it holds a public type, so each one holds
// one empty placeholder class that nothing uses.
namespace Fabric.Crashlytics.DMZ
{
	public static class DMZPlaceholder
	{
	}
}

namespace P31
{
	public static class P31Placeholder
	{
	}
}

namespace P31.ThinJSON
{
	public static class ThinJSONPlaceholder
	{
	}
}

namespace P31.Web
{
	public static class WebPlaceholder
	{
	}
}

namespace P31RestKit
{
	public static class P31RestKitPlaceholder
	{
	}
}

namespace IxnefenLocalization
{
	public static class IxnefenLocalizationPlaceholder
	{
	}
}

namespace com.spacepuppy.Project
{
	public static class ProjectPlaceholder
	{
	}
}

namespace Zenmetor.Lumberyard.Metrics
{
	public static class MetricsPlaceholder
	{
	}
}
