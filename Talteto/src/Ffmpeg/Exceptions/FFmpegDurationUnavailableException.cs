/*
 * Exception with the standard constructors: none, a message, a message with an inner exception,
 * and the serialization form.
 */
using System;
using System.Runtime.Serialization;

namespace Talteto.Ffmpeg.Exceptions
{
    [Serializable]
    public class FFmpegDurationUnavailableException : Exception
    {
        public FFmpegDurationUnavailableException()
        {
        }

        public FFmpegDurationUnavailableException(string message) : base(message)
        {
        }

        public FFmpegDurationUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from SerializationInfo, as [Serializable]
        /// requires.
        /// </summary>
        protected FFmpegDurationUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
