/*
 * The three states a player reports from GetCurrentPlaybackState.
 */
namespace Talteto.Core.Player
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused
    }
}
