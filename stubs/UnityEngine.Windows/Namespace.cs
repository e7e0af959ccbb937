// Stand-in: the scripts only import this namespace.
namespace UnityEngine.Windows
{
    public static class CrashReporting { }
}
