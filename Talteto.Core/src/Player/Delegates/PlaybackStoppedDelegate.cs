/*
 * Callback signature invoked with event arguments when playback stops.
 */
namespace Talteto.Core.Player.Delegates
{
    public delegate void PlaybackStoppedDelegate(PlaybackStoppedEventArgs e);
}
