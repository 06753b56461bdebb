namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate informing that it's now possible to start the request <see cref="AbstractStream{TService}.Connect()"/>.
    /// </summary>
    public delegate void StreamIsReadyDelegate();
}
