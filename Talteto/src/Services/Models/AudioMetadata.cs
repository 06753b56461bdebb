/*
 * Reads basic facts about an audio file through NAudio's AudioFileReader: size, duration and wave
 * format. FromFile is the only way to build an instance and never throws for a bad path or an
 * unreadable file; it catches the error and returns an object with IsValid false and the message.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace Talteto.Services.Models
{
    public class AudioMetadata
    {
        private AudioMetadata() { }

        public string FilePath { get; private set; }
        public TimeSpan Duration { get; private set; }
        public int SampleRate { get; private set; }
        public int Channels { get; private set; }
        public int BitsPerSample { get; private set; }
        public int AverageBytesPerSecond { get; private set; }
        /// <summary>
        /// Converts bytes per second to kilobits: 176400 bytes/s gives 176400 * 8 / 1000 = 1411.2
        /// kbps.
        /// </summary>
        public double BitrateKbps => (AverageBytesPerSecond * 8) / 1000.0;
        public long FileSize { get; private set; }
        public bool IsValid { get; private set; }
        public string ErrorMessage { get; private set; }

        public static AudioMetadata FromFile(string filePath)
        {
            // FilePath is set before the checks, so an invalid result can still name the file.
            var metadata = new AudioMetadata { FilePath = filePath };

            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    throw new ArgumentException("File path cannot be null or empty.");
                
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Audio file not found.", filePath);

                var fileInfo = new FileInfo(filePath);
                metadata.FileSize = fileInfo.Length;

                // The reader is disposed right after the format is read, so the returned object
                // holds no open file.
                using (var reader = new AudioFileReader(filePath))
                {
                    var waveFormat = reader.WaveFormat;

                    metadata.Duration = reader.TotalTime;
                    metadata.SampleRate = waveFormat.SampleRate;
                    metadata.Channels = waveFormat.Channels;
                    metadata.BitsPerSample = waveFormat.BitsPerSample;
                    metadata.AverageBytesPerSecond = waveFormat.AverageBytesPerSecond;
                }

                metadata.IsValid = true;
            }
            catch (Exception ex)
            {
                metadata.IsValid = false;
                metadata.ErrorMessage = ex.Message;
            }

            return metadata;
        }
        
        public override string ToString()
        {
            // A valid result prints, for example, song.mp3: 00:03:25, 1411 kbps, 44100 Hz, 2 ch.
            return IsValid
                ? $"{Path.GetFileName(FilePath)}: {Duration:hh\\:mm\\:ss}, {BitrateKbps:F0} kbps, {SampleRate} Hz, {Channels} ch"
                : $"Invalid metadata for {FilePath}: {ErrorMessage}";
        }
    }
}
