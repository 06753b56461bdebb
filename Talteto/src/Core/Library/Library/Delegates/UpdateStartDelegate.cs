/*
 * Parameterless signal that a repository update has started.
 */
namespace Talteto.Core.Library.Library.Delegates
{
    public delegate void UpdateStartDelegate();
}
