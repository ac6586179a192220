/*
 * Re-exposes the inherited DataContext on a Freezable. The constructor's empty Binding makes the
 * property take the data context of whatever element holds this object.
 */
using System.Windows;
using System.Windows.Data;

namespace FairbrieftClient.UI
{
    public class DataContextSpy : Freezable
    {

        public DataContextSpy()
        {
            BindingOperations.SetBinding(this, DataContextProperty,
                new Binding());
        }

        public object DataContext
        {
            get => GetValue(DataContextProperty);
            set => SetValue(DataContextProperty, value);
        }

        /// <summary>
        /// Freezable requires this factory for clones. It returns a fresh spy, whose constructor
        /// binds it again.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new DataContextSpy();

        public static readonly DependencyProperty DataContextProperty =
            FrameworkElement.DataContextProperty.AddOwner(typeof(DataContextSpy));
    }
}
