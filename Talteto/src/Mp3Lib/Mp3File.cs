namespace Mp3Lib
{
    /// <summary>
    /// An MP3 file (ID3v2 tag). The work is done by MusicFile.
    /// </summary>
    public class Mp3File : MusicFile, IMusicFile
    {
        public Mp3File(string path) : base(path)
        {
        }
    }
}
