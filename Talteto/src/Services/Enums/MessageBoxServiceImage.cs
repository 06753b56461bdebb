/*
 * Icon kinds a message box service can show, including None.
 */
namespace Talteto.Services.Enums
{
    public enum MessageBoxServiceImage
    {
        None, Error, Question, Warning, Information
    }
}
