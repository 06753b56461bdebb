namespace Mp3Lib
{
    /// <summary>
    /// A WAV file (ID3v2 chunk). The work is done by MusicFile.
    /// </summary>
    public class WavFile : MusicFile, IMusicFile
    {
        public WavFile(string path) : base(path)
        {
        }
    }
}
