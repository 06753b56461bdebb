/*
 * Argument classes carried by the streaming events. They are plain property bags, and none of them
 * derive from EventArgs.
 */
using System;
using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    public class AlbumUriEventArgs
    {
        public string SmallAlbumImageUri { get; set; }
        public string MediumAlbumImageUri { get; set; }
        public string LargeAlbumImageUri { get; set; }
        
        public Exception Error { get; set;}

        public override string ToString()
        {
            // Returns the first available of: the error text, the large, medium or small image
            // URI, and finally the type name.
            return Error?.ToString() ?? LargeAlbumImageUri ?? MediumAlbumImageUri ?? SmallAlbumImageUri ?? base.ToString();
        }
    }
    
    public class SongDataUpdatedEventArgs
    {
        public Song Song { get; set; }

        public override string ToString()
        {
            // Prints "null" when no song is set.
            return Song?.ToString() ?? "null";
        }
    }
    public class StreamCannotConnectEventArgs
    {
        /// <summary>
        /// A public int field; the reason codes are not defined in this type.
        /// </summary>
        public int Reason;
    }
    
    public class StreamIsDisconnectedEventArgs
    {
        public Exception Error { get; set;}
        public Song LastSong { get; set; }
        public bool IsRecording { get; set; }
    }
    
    public class StreamIsNotReadyEventArgs
    {
        public bool IsCancelled { get; set; }
        public Exception Error { get; set; }
    }

    public class UpdateWaitingActionDescriptionEventArgs
    {
        public string Message { get; set;}
    }
}
