using System.Windows;

namespace Talteto.Gui.Services.Delegates
{
    // A delegate type for button info.
    public delegate void MessageBoxResultDelegate(MessageBoxResult messageBoxResult);
}
