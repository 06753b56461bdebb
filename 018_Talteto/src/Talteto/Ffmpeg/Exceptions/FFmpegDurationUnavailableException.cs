/*
 * Signals that an ffmpeg Duration line reported N/A instead of a time.
 * FfmpegOutputParser.GetDurationFrom throws it after resetting its stored duration to zero.
 */
using System;
using System.Runtime.Serialization;

namespace Talteto.Ffmpeg.Exceptions
{
    [Serializable]
	public class FFmpegDurationUnavailableException: Exception
	{
		public FFmpegDurationUnavailableException()
			: base()
		{
		}

		public FFmpegDurationUnavailableException(string message)
			: base(message)
		{
		}

		public FFmpegDurationUnavailableException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FFmpegDurationUnavailableException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
