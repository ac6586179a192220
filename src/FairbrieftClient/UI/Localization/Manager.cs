using System.ComponentModel;
using System.Globalization;
using System.Threading;
using FairbrieftClient.Properties;

namespace FairbrieftClient.UI.Localization
{
    /// <summary>
    /// Hands out the texts of Properties.Resources in the current language. Bindings made by the
    /// Localization markup extension read the indexer and refresh when the language changes.
    /// </summary>
    public class Manager : INotifyPropertyChanged
    {
        public static Manager Instance { get; } = new Manager();

        public event PropertyChangedEventHandler PropertyChanged;

        private Manager()
        {
        }

        public string this[string Key] => GetLocalizedString(Key);

        /// <summary>
        /// Null when no resource holds the key. Until ChangeLanguage runs, the thread's UI culture
        /// picks the language.
        /// </summary>
        public string GetLocalizedString(string Key)
        {
            return Resources.ResourceManager.GetString(Key, Resources.Culture);
        }

        public void ChangeLanguage(CultureInfo Culture)
        {
            Resources.Culture = Culture;
            CultureInfo.DefaultThreadCurrentUICulture = Culture;
            Thread.CurrentThread.CurrentUICulture = Culture;
            // "Item[]" is the name WPF bindings listen to for indexer changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
