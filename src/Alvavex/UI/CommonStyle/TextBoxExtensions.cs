/*
 * Provides a Placeholder attached string for TextBox templates and a shared command that clears
 * whichever TextBox is passed as its parameter. Any other parameter is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvavex.UI.CommonStyle
{
    public class TextBoxExtensions
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached("Placeholder", typeof(string), typeof(TextBoxExtensions), new PropertyMetadata(null));
        /// <summary>
        /// The value is cast to string, so a non-string value throws InvalidCastException.
        /// </summary>
        public static void SetPlaceholder(UIElement Element, object Value) => Element.SetValue(PlaceholderProperty, (string)Value);
        public static object GetPlaceholder(UIElement Element) => Element.GetValue(PlaceholderProperty);

        public static ICommand ClearCmd = new ExtensionCmd(Param => { if (Param is TextBox Box) { Box.Clear(); } });
    }
}
