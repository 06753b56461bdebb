/*
 * Naming parts with distinct power-of-two values, so they can be combined bitwise.
 */
namespace Talteto.Converter.Commons.Naming
{
    public enum NamingFeaturesFlags
    {
        Artist = 1,
        Title = 2,
        Album = 4,
        TrackNumber = 8
    }
}
