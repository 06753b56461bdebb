namespace TorriTra.Media.FFmpeg
{
    /// <summary>
    /// Define ffmpeg stream types.
    /// </summary>
	public enum FFmpegStreamType
	{
        /// <summary>
        /// Video stream.
        /// </summary>
		Video,

        /// <summary>
        /// Audio stream.
        /// </summary>
		Audio,

        /// <summary>
        /// Subtitle stream.
        /// </summary>
		Subtitle,

        /// <summary>
        /// Unknown stream type. 
        /// </summary>
		Unknown
	}
}
