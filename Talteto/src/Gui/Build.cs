namespace Talteto.Gui
{
  /// <summary>
  /// 	The timestamp when this assembly was compiled. We use this to identify, which version of this program the user is using.
  /// </summary>
  public static class Build
  {
    /// <summary>
    /// Logged as the build date during startup. Trim strips only outer spaces, so the double space
    /// inside stays.
    /// </summary>
    public static string Timestamp = "15.04.2016  8:57:49,80".Trim();
  }
}
