namespace Talteto.Core.Player.Delegates
{
    /// <summary>
    /// Type of ITaltetoPlayer.OnPlaybackStopped.
    /// </summary>
    public delegate void PlaybackStoppedDelegate(PlaybackStoppedEventArgs e);
}
