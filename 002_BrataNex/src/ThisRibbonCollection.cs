/*
 * Declares a sealed internal class in BrataNex that has no members.
 */
namespace BrataNex
{
    internal sealed class ThisRibbonCollection
    {
    }
}
