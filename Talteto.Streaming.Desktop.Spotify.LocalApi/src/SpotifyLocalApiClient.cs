/*
 * Album art sizes, and the discovering, connecting and connected stages of a local connection.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Talteto.Streaming.Desktop.Spotify.LocalApi {
    public enum AlbumArtSize {
        SIZE_160,

        SIZE_320,

        SIZE_640
    }

    public enum SpotifyLocalState {
        Discovering,

        Connecting,

        Connected
    }

}
