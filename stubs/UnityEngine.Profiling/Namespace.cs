// Stand-in: the scripts only import this namespace.
namespace UnityEngine.Profiling
{
    public static class Profiler { }
}
