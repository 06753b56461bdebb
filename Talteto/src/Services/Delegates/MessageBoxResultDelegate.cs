/*
 * Callback signature that receives the result chosen in a WPF message box.
 */
using System.Windows;

namespace Talteto.Services.Delegates
{
    public delegate void MessageBoxResultDelegate(MessageBoxResult messageBoxResult);
}
