namespace Talteto.Core.Player
{
    /// <summary>
    /// Returned by ITaltetoPlayer.GetCurrentPlaybackState. It sits in the player namespace, not
    /// in Audion.
    /// </summary>
    public enum PlaybackState
    {
        Stopped, Playing, Paused
    }
}
