using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;
using NAudio.Wave;
using Talteto.Services.Interfaces;
using Talteto.Services.Models;

namespace Talteto.Services
{
    public sealed class WaveformService : IWaveformService
    {
        private readonly IAbLog _log;

        public WaveformService(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns at most targetPointCount peaks scaled to 0..1, one per block of samples.
        /// </summary>
        public async Task<List<float>> GeneratePeaksAsync(string filePath, int targetPointCount, CancellationToken cancellationToken = default)
        {
            try
            {
                // The logger is used without a null check, so it must be given to the constructor.
                _log.Info($"Waveform generation started for file {filePath}");

                // Validation throws inside the try, so a bad argument is also logged. The finally
                // still logs "completed" after a failure.
                if (string.IsNullOrWhiteSpace(filePath))
                    throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));
                
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Audio file not found.", filePath);
                
                if (targetPointCount <= 0)
                    throw new ArgumentOutOfRangeException(nameof(targetPointCount), "Target point count must be greater than zero.");

                return await Task.Run(() =>
                {
                    // AudioFileReader handles all common formats (MP3, WAV, AIFF)
                    var peaks = new List<float>();

                    using (var reader = new AudioFileReader(filePath))
                    {
                        // 1. Calculate Total Samples
                        // Total Samples = Total Byte Length / (Bytes per Sample)
                        // Note: WaveStream.Length is the total data size (often excluding the header)
                        int bytesPerSample = reader.WaveFormat.BitsPerSample / 8;
                        // AudioFileReader delivers 32-bit float samples, so bytesPerSample is 4.
                        // totalSamples counts interleaved samples across all channels. Example: 3
                        // minutes of 44.1 kHz stereo is 15,876,000 samples, so 1,000 points give a
                        // block size of 15,876.
                        int totalSamples = (int)(reader.Length / bytesPerSample);

                        // 2. Determine the actual number of blocks to read to create target points
                        // Block Size = Total Samples / Target Count
                        int blockSize = totalSamples / targetPointCount;
                        
                        // Protect against zero size blocks for very short files or excessively large target counts
                        if (blockSize < 1) blockSize = 1;
                        // A read must cover whole frames (one sample per channel), or the WAV reader refuses it.
                        blockSize = Math.Max(1, blockSize / reader.WaveFormat.Channels) * reader.WaveFormat.Channels;

                        // Blocks span interleaved channels, so one peak covers all channels
                        // together.
                        var buffer = new float[blockSize];
                        int blockedRead;

                        // 3. Read and Calculate Peaks
                        while ((blockedRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // IMPORTANT: Check for cancellation inside the loop
                            cancellationToken.ThrowIfCancellationRequested(); 
                            
                            float maxPeak = 0.0f;

                            // Find the maximum absolute value within the block
                            for (int i = 0; i < blockedRead; i++)
                            {
                                float absValue = Math.Abs(buffer[i]);
                                if (absValue > maxPeak)
                                {
                                    maxPeak = absValue;
                                }
                            }

                            // Because the block size is rounded down, the target is reached before
                            // the end of the file and any leftover tail is not read. Example:
                            // 1,003 samples with a target of 1,000 leave the last 3 samples
                            // unread. Files shorter than the target give fewer points.
                            peaks.Add(maxPeak);

                            // Stop when we have reached or exceeded the target resolution
                            if (peaks.Count >= targetPointCount)
                            {
                                break;
                            }
                        }
                    }

                    // 4. Normalize Data (Optional, but good practice for visualization)
                    if (peaks.Count > 0)
                    {
                        float maxOverall = peaks.Max();
                        if (maxOverall > 0)
                        {
                            for (int i = 0; i < peaks.Count; i++)
                            {
                                // Scales so the loudest block is 1.0. An all-silent file stays at
                                // zero because a maximum of 0 skips the division.
                                peaks[i] = peaks[i] / maxOverall;
                            }
                        }
                    }

                    return peaks;

                }, cancellationToken);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to generate audio waveform peaks for file {filePath}", ex);
                // Rethrown unchanged after logging.
                throw;
            }
            finally
            {
                _log.Info($"Waveform generation completed for file {filePath}, TargetPointCount: {targetPointCount}");
            }
        }
    }
}
