namespace Audion
{
    /// <summary>
    /// Provides FFT data.
    /// </summary>
    public interface ISpectrumProvider
    {
        /// <summary>
        /// Returns the FFT data.
        /// </summary>
        /// <param name="fftBuffer">The buffer to be filled with the FFT data.</param>
        /// <param name="context">Another object may provide FFT data.</param>
        /// <returns>
        /// False if no new frame is available since last call.
        /// </returns>
        bool GetFftData(float[] fftBuffer, object context);

        /// <summary>
        /// Returns the index in the FFT array of the first element with an equal or higher frequency 
        /// than the frequency passed to this method.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <returns>The found index or -1 on error or if not found.</returns>        
        int GetFftBandIndex(float frequency);
    }
}
