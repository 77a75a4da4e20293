// Stand-in for MethodTimer: the namespace the program imports. Its weaver, which times the methods
// marked [Time], is not rebuilt; the mark does nothing here.
namespace MethodTimer;

[System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Class | System.AttributeTargets.Constructor)]
public sealed class TimeAttribute : System.Attribute
{
}
