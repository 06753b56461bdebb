using System;

namespace Talteto.Core.Player.Delegates
{
    /// <summary>
    /// Filled from CSCore's stop event by TaltetoPlayer. HasError and Exception are copied from
    /// it unchanged.
    /// </summary>
    public class PlaybackStoppedEventArgs
    {
        // Summary:
        //     Returns the exception that stopped playback or null if playback has ended successfully.
        public Exception Exception { get; set; }

        // Summary:
        //     Returns whether the playback stopped due to an error or not.
        public bool HasError { get; set; }
    }
}
