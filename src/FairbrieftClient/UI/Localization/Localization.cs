using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace FairbrieftClient.UI.Localization
{
    /// <summary>
    /// {lex:Localization Key=...} in XAML: a one-way binding to Manager's text for Key, so the
    /// text follows a change of language at once.
    /// </summary>
    public class Localization : MarkupExtension
    {
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider ServiceProvider)
        {
            return new Binding($"[{Key}]") { Source = Manager.Instance, Mode = BindingMode.OneWay }.ProvideValue(ServiceProvider);
        }
    }
}
