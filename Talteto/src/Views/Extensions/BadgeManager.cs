/*
 * Defines an attached boolean ShowBadge property that any element can carry, read and written
 * through the static Get and Set accessors that XAML uses.
 */
using System.Windows;

namespace Talteto.Views.Extensions
{
    public static class BadgeManager
    {
        /// <summary>
        /// Defaults to false and registers no change callback, so setting it has an effect only
        /// where something reads it.
        /// </summary>
        public static readonly DependencyProperty ShowBadgeProperty =
            DependencyProperty.RegisterAttached("ShowBadge", typeof(bool), typeof(BadgeManager), new PropertyMetadata(default(bool)));

        public static bool GetShowBadge(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowBadgeProperty);
        }

        public static void SetShowBadge(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowBadgeProperty, value);
        }
    }
}
