/*
 * Asynchronously builds a list of peak values from a file for a target point count, and can be
 * cancelled.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talteto.Services.Interfaces
{
    public interface IWaveformService
    {
        Task<List<float>> GeneratePeaksAsync(string filePath, int targetPointCount, CancellationToken cancellationToken = default(CancellationToken));
    }
}
