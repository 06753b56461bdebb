/*
 * Names the message box icon choices, with fixed values zero through four.
 */
namespace Talteto.Gui.Services.Enums
{
    public enum MessageBoxServiceImage
    {
        None = 0,
        Error = 1,
        Question = 2,
        Warning = 3,
        Information = 4
    }
}
