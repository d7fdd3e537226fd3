// Stand-in for the Android platform: namespaces the app only imports (Java.Interop, Java.Nio.Channels, Android.Provider, Android.Renderscripts, AndroidX.Activity.Result).
namespace Java.Interop
{
    internal static class JniPlaceholder
    {
    }
}

namespace Java.Nio.Channels
{
    internal static class ChannelsPlaceholder
    {
    }
}

namespace Android.Provider
{
    internal static class ProviderPlaceholder
    {
    }
}

namespace Android.Renderscripts
{
    internal static class RenderscriptsPlaceholder
    {
    }
}

namespace AndroidX.Activity.Result
{
    internal static class ResultPlaceholder
    {
    }
}
