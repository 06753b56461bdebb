namespace Mp3Lib
{
    /// <summary>
    /// A FLAC file (Xiph comment). The work is done by MusicFile.
    /// </summary>
    public class FlacFile : MusicFile, IMusicFile
    {
        public FlacFile(string path) : base(path)
        {
        }
    }
}
