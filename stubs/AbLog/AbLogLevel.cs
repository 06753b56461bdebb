// Stand-in for the maker's AbLog library (not served by any registry): log levels.
namespace AbLog.Enumerations
{
    public enum AbLogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4
    }
}
