/*
 * Tells regular track entries apart from advertisement entries.
 */
namespace Talteto.Core.Commons.Enums
{
    public enum SongTypes
    {
        Track,
        Advertisment
    }
}
