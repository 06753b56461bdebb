// Stand-in for the maker's AbCommons library (not served by any registry): its older namespace spelling
// "ABCommons", which Talteto/src/Streaming/Desktop/DefaultStereoMix.cs still imports but takes nothing from.
namespace ABCommons
{
    /// <summary>Only makes the namespace exist; a namespace without a type is not emitted.</summary>
    internal static class NamespaceAnchor
    {
    }
}
