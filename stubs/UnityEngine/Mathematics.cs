// A stand-in for Unity's Mathematics package, not the package: the scripts in src/ name the
// namespace but call none of its members, so it holds one empty type for the name to resolve.
namespace Unity.Mathematics
{
#pragma warning disable CS8981 // the package's own lower-case name
    public static class math
    {
    }
}
