/*
 * Asynchronously cuts a source file between start and end seconds into an output path, with an
 * optional new title, progress reporting and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talteto.Services.Interfaces
{
    public interface IAudioCuttingService
    {
        Task<string> CutAudioAsync(string sourcePath, double startSeconds, double endSeconds, string outputPath, string newTitle = null, IProgress<int> progress = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
