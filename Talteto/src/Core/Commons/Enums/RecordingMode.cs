/*
 * Whether a recording session covers a playlist, an album or a single song.
 */
namespace Talteto.Core.Commons.Enums
{
    public enum RecordingMode
    {
        Playlist,
        Album,
        Single
    }
}
