/*
 * Keeps an attached Preview value on a ComboBox that follows the hovered item while the drop-down
 * is open and follows the selection otherwise. Setting PreviewIsUsed on a ComboBox hooks its
 * selection, drop-down open and drop-down close events. The open handler starts mouse tracking,
 * and the close handler stops it and falls back to SelectedItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvavex.UI.CommonStyle
{
    public class ComboBoxExtensions
    {
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.RegisterAttached("Preview", typeof(object), typeof(ComboBoxExtensions), new PropertyMetadata(null));
        public static void SetPreview(UIElement Element, object Value)
        {
            // A ComboBoxItem is not stored itself. A new ComboBoxItem with the same Content is
            // stored instead, because an element already placed in the drop-down cannot also be
            // the visual child of another parent.
            if(Value is ComboBoxItem Item) { Element.SetValue(PreviewProperty, new ComboBoxItem() { Content = Item.Content }); }
            else { Element.SetValue(PreviewProperty, Value); }
        }
        public static object GetPreview(UIElement Element) => Element.GetValue(PreviewProperty);

        public static readonly DependencyProperty PreviewIsUsedProperty = DependencyProperty.RegisterAttached("PreviewIsUsed", typeof(bool), typeof(ComboBoxExtensions), new PropertyMetadata(false, PreviewIsUsedChanged));
        public static void SetPreviewIsUsed(UIElement Element, bool Value) => Element.SetValue(PreviewIsUsedProperty, Value);
        public static bool GetPreviewIsUsed(UIElement Element) => (bool)Element.GetValue(PreviewIsUsedProperty);

        public static void PreviewIsUsedChanged(DependencyObject DepObj, DependencyPropertyChangedEventArgs Args)
        {
            if(DepObj is ComboBox Combo)
            {
                SelectionChangedEventHandler SelectedChanged = new SelectionChangedEventHandler((object _, SelectionChangedEventArgs e) =>
                {
                    // Only the first newly selected item is used. A selection cleared to nothing
                    // leaves the previous preview in place.
                    if (e.AddedItems.Count > 0)
                        SetPreview(Combo, e.AddedItems[0]);
                });
                MouseEventHandler MouseMoved = new MouseEventHandler((object _, MouseEventArgs e) =>
                {
                    // ContainerFromElement finds the item container that holds the element under
                    // the pointer. When the pointer is over no item, such as the drop-down border,
                    // the preview goes back to SelectedItem.
                    if (Combo.ContainerFromElement(e.OriginalSource as DependencyObject) is DependencyObject HoveredContainer)
                    {
                        object HoveredItem = Combo.ItemContainerGenerator.ItemFromContainer(HoveredContainer);
                        // These are reference comparisons, and they skip rewriting the property
                        // when the stored value is already the same object.
                        if (GetPreview(Combo) != HoveredItem)
                            SetPreview(Combo, HoveredItem);
                    }
                    else if(GetPreview(Combo) != Combo.SelectedItem)
                        SetPreview(Combo, Combo.SelectedItem);
                });
                EventHandler ComboDropDownOpened = new EventHandler((object a, EventArgs b) =>
                {
                    Combo.MouseMove += MouseMoved;
                });
                EventHandler ComboDropDownClosed = new EventHandler((object a, EventArgs b) =>
                {
                    Combo.MouseMove -= MouseMoved;
                    // Undoes any hover preview that is left when the drop-down closes without a
                    // new pick.
                    if (GetPreview(Combo) != Combo.SelectedItem)
                        SetPreview(Combo, Combo.SelectedItem);
                });

                Combo.SelectionChanged += SelectedChanged;
                Combo.DropDownOpened += ComboDropDownOpened;
                Combo.DropDownClosed += ComboDropDownClosed;
            }
        }
    }
}
