/*
 * Each naming feature is its own bit, so several combine bitwise, for example Artist | Album = 5.
 */
using System;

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
