/*
 * Declares a WPF attached property, ContentTemplate, that XAML can set on any element. It is typed
 * DataTemplate, defaults to null, and the static Get and Set accessors are the ones the XAML
 * parser looks for by name.
 */
using System.Windows;

namespace Talteto.Helpers
{
    public static class GlyphManager
    {
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.RegisterAttached("ContentTemplate", typeof(DataTemplate), typeof(GlyphManager), new PropertyMetadata(null));

        public static object GetContentTemplate(DependencyObject obj)
        {
            return obj.GetValue(ContentTemplateProperty);
        }

        public static void SetContentTemplate(DependencyObject obj, object value)
        {
            // The accessor takes object, but SetValue rejects any value that is not a DataTemplate
            // or null.
            obj.SetValue(ContentTemplateProperty, value);
        }
    }
}
