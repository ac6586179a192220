/*
 * Code-behind for a settings panel that copies the stored application settings into its controls
 * and writes them back on save. LoadFromSettings fills the printer properties, text boxes, combo
 * boxes and toggles from SettingsManager.Instance.Settings. SaveSettingsClick reads them all back
 * and then restarts the application when the server changed, handing the paths of queued jobs to
 * the new process through a temporary file. It rechecks the login when the username changed. A
 * language picked in the list is applied at once as a preview, and ResetLanguageIfNeeded reverts
 * it if the panel is closed without saving.
 */
using Alvavex.UI;
using Alvavex.Wrappers;
using FairbrieftClient.Utils;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI
{
  /// <summary>
  /// Logica di interazione per SettingsMask.xaml
  /// </summary>
  public partial class SettingsMask : UserControl, INotifyPropertyChanged
  {
    private SettingsManager Manager = SettingsManager.Instance;
    private Regex NonDigits = new Regex("[^0-9]+"); //regex that matches disallowed text
    /// <summary>
    /// Set when the list applied a language that has not been saved; ResetLanguageIfNeeded uses it
    /// to restore the saved language.
    /// </summary>
    private bool LanguageChanged = false;
    /// <summary>
    /// Guards LanguageListSelectionChanged against re-entering itself, because replacing the list's
    /// items and selected index raises SelectionChanged again.
    /// </summary>
    private bool IgnoreLanguageChange = false;
    /// <summary>
    /// The language currently applied to the UI. It can differ from the saved one while a choice is
    /// being previewed.
    /// </summary>
    private string CurrentLanguage = SettingsManager.Instance.Settings.Language;
    /// <summary>
    /// False while a save is running, so a second click during the awaited login check is ignored.
    /// </summary>
    private bool CanSaveSettingsClick = true;

    public SettingsMask()
    {
      InitializeComponent();
      LoadFromSettings();
    }

    public bool Color { get; set; }
    public bool Duplex { get; set; }
    public Grammage Grammage { get; set; }
    public Envelope Envelope { get; set; }
    public Certified Certified { get; set; }
    public Priority Priority { get; set; }
    public ReceiptNotification ReceiptNotification { get; set; }
    public int DeliveryAttempts { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    public void LoadFromSettings()
    {
      // All three panel toggles are enabled again, undoing OnlyProxyEnabled.
      Userdata.IsEnabled = true;
      Printing.IsEnabled = true;
      Proxy.IsEnabled = true;
      #region Printer panel

      Color = Manager.Settings.Color;
      Duplex = Manager.Settings.Duplex;
      Grammage = Manager.Settings.Grammage;
      Envelope = Manager.Settings.Envelope;
      Certified = Manager.Settings.Certified;
      Priority = Manager.Settings.Priority;
      ReceiptNotification = Manager.Settings.ReceiptNotification;
      DeliveryAttempts = Manager.Settings.DeliveryAttempts;
      // The printing page's grids read these plain properties again each time the panel opens.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));

      #endregion

      #region User panel

      CheckBoxRemember.IsChecked = Manager.Settings.Remember;
      TextBoxUsername.Text = Manager.Settings.Username;
      PasswordField.SecuredPassword.Password = Manager.Settings.Password;

      #endregion

      #region Proxy panel

      ComboBoxProxyType.SelectedItem = Manager.Settings.ProxyProtocol;
      TextBoxHost.Text = Manager.Settings.ProxyHost;
      TextBoxPort.Text = Manager.Settings.ProxyPort.ToString();
      TextBoxProxyUser.Text = Manager.Settings.ProxyUserName;
      TextBoxProxyPassword.SecuredPassword.Password = Manager.Settings.ProxyPassword;

      #endregion

      #region Application language

      LanguageList.ItemsSource = new ObservableCollection<string>(EnumUtils.GetEnumerableOf<Localization.Languages>());
      LanguageList.SelectedIndex = GetCurrentLanguageIndex(Manager.Settings.Language);
      OverrideSuppliedLang.IsChecked = Manager.Settings.IgnoreBrewerLanguage;
      UseBrewerPrintSettings.IsChecked = Manager.Settings.UseBrewerPrintSettings;
      TextBoxDescription.Text = Manager.Settings.Description;

      #endregion

      #region Server

      // The server combo box gets its item list and selected index together, because an unknown
      // stored address adds an extra custom entry to the list.
      Tuple<int, ObservableCollection<string>> p = GetServerInfo(Manager.Settings.BaseURL);
      ComboBoxServer.ItemsSource = p.Item2;
      ComboBoxServer.SelectedIndex = p.Item1;

      #endregion

      #region Backup

      BackupEnabled.IsChecked = Manager.Settings.BackupEnabled;
      BrowsePath.Text = Manager.Settings.BackupPath;

  #endregion
}

    private Tuple<int, ObservableCollection<string>> GetServerInfo(string Server)
    {
      // The list holds the known server descriptions without the custom one. The partner address
      // is tested first because it also contains the general backend host and would otherwise
      // match the default server; an empty address also selects the default. If nothing matched,
      // the custom entry is appended and selected, e.g. at index 3 when the list held three
      // entries.
      ObservableCollection<string> options = new ObservableCollection<string>(EnumUtils.GetEnumerableOfExcept(KnownServers.CUSTOM));
      int selectedIndex = -1;
      if(Server.Contains("letter-backend.example/service-partner"))
      {
        selectedIndex = options.IndexOf(EnumUtils.GetEnumDescription(KnownServers.FB_DATEV));
      } else if(Server.Contains("letter-backend.example") || String.IsNullOrEmpty(Server))
      {
        selectedIndex = options.IndexOf(EnumUtils.GetEnumDescription(KnownServers.FB_DE));
      } else if (Server.Contains("letter-es.example"))
      {
        selectedIndex = options.IndexOf(EnumUtils.GetEnumDescription(KnownServers.FB_ES));
      }

      if (selectedIndex == -1)
      {
        options.Add(EnumUtils.GetEnumDescription(KnownServers.CUSTOM));
        selectedIndex = options.Count - 1;
      }
      return new Tuple<int, ObservableCollection<string>>(selectedIndex, options);
    }

    /// <summary>
    /// This and GetCurrentLanguageLetters map es, de and en to 0, 1 and 2 and back. An unknown code
    /// selects index 2 (en), while an index outside 0 to 2, such as -1 for no selection, maps back
    /// to de, so the two fallbacks differ.
    /// </summary>
    private int GetCurrentLanguageIndex(string Language)
    {
      switch (Language)
      {
        case "es":
          return 0;
        case "de":
          return 1;
        case "en":
          return 2;
        default:
          return 2; 
      }
    }

    private string GetCurrentLanguageLetters()
    {
      switch (LanguageList.SelectedIndex)
      {
        case 0:
          return "es";
        case 1:
          return "de";
        case 2:
          return "en";
        default:
          return "de";
      }
    }

    public void SelectUserData()
    {
      Userdata.IsChecked = true;
    }

    public void SelectPrinting()
    {
      Printing.IsChecked = true;
    }

    public void SelectProxy()
    {
      Proxy.IsChecked = true;
    }

    public void OnlyProxyEnabled()
    {
      // Leaves only the proxy panel usable; the other two toggles stay disabled until
      // LoadFromSettings runs.
      Userdata.IsEnabled = false;
      Printing.IsEnabled = false;
      Proxy.IsEnabled = true;
    }

    private void CloseClick(object sender, RoutedEventArgs e)
    {
      // Unsaved edits stay in the controls until LoadFromSettings refills them; only a previewed
      // language is reverted here.
      Visibility = Visibility.Hidden;
      ResetLanguageIfNeeded();
    }

    public void ResetLanguageIfNeeded()
    {
      if (LanguageChanged)
      {
        LanguageChanged = false;
        // Reapplies the saved language and then rebuilds the list so its item texts follow it. The
        // flag keeps the rebuild from being handled as a new choice.
        Localization.Manager.Instance.ChangeLanguage(System.Globalization.CultureInfo.GetCultureInfo(Manager.Settings.Language));
        IgnoreLanguageChange = true;
        try
        {
          LanguageList.ItemsSource = new ObservableCollection<string>(EnumUtils.GetEnumerableOf<Localization.Languages>());
          LanguageList.SelectedIndex = GetCurrentLanguageIndex(Manager.Settings.Language);
          // Ensure when binding list again, that current language is saved
          CurrentLanguage = Manager.Settings.Language;
        }
        finally
        {
          IgnoreLanguageChange = false;
        }
      }
    }

    private async void SaveSettingsClick(object sender, RoutedEventArgs e)
    {
      if (!CanSaveSettingsClick)
      {
        return;
      }
      try
      {
        CanSaveSettingsClick = false;
        string SelectedServer = GetCurrentServer();
        // Both comparisons are taken before the settings are overwritten below; after that they
        // would always compare equal.
        bool userUpdated = this.TextBoxUsername.Text != Manager.Settings.Username;
        bool serverSwitched = SelectedServer != Manager.Settings.BaseURL;

        #region Printer panel

        Manager.Settings.Color = Color;
        Manager.Settings.Duplex = Duplex;
        Manager.Settings.Envelope = Envelope;
        Manager.Settings.Grammage = Grammage;
        Manager.Settings.Certified = Certified;
        Manager.Settings.Priority = Priority;
        Manager.Settings.ReceiptNotification = ReceiptNotification;
        Manager.Settings.DeliveryAttempts = DeliveryAttempts;
        #endregion

        #region User panel
        Manager.Settings.Username = TextBoxUsername.Text;
        Manager.Settings.Password = PasswordField.SecuredPassword.Password;
        Manager.Settings.Remember = CheckBoxRemember.IsChecked ?? false;
        #endregion

        #region Proxy panel

        Manager.Settings.ProxyProtocol = (ProxyType)ComboBoxProxyType.SelectedItem;
        Manager.Settings.ProxyHost = TextBoxHost.Text;
        // An empty port, or a digit string too long for a number, defaults to 8080.
        Manager.Settings.ProxyPort = Int32.TryParse(TextBoxPort.Text, out int Port) ? Port : 8080;
        Manager.Settings.ProxyUserName = TextBoxProxyUser.Text;
        Manager.Settings.ProxyPassword = TextBoxProxyPassword.SecuredPassword.Password;

        #endregion

        #region Application language

        Manager.Settings.UseBrewerPrintSettings = UseBrewerPrintSettings.IsChecked ?? false;
        Manager.Settings.IgnoreBrewerLanguage = OverrideSuppliedLang.IsChecked ?? false;
        Manager.Settings.Language = GetCurrentLanguageLetters();
        Manager.Settings.Description = TextBoxDescription.Text;

        #endregion

        #region Server

        Manager.Settings.BaseURL = SelectedServer;
        #endregion

        #region Backup

        Manager.Settings.BackupEnabled = BackupEnabled.IsChecked ?? false;
        Manager.Settings.BackupPath = BrowsePath.Text;
        #endregion

        // Saving makes the previewed language the applied one. LanguageChanged stays set, so a
        // later close still reapplies Manager.Settings.Language, which now matches it.
        CurrentLanguage = Manager.Settings.Language;
        Visibility = Visibility.Hidden;
        if (serverSwitched)
        {
          QuickLogger.LogInfo("Server switch");
          #region Proxy restart

          string proxiedFilesPath = null;
          // Queued job paths are joined with '|' and the trailing separator is cut off, e.g. two
          // jobs A and B give "A|B". With no jobs no file is written and the new process gets an
          // empty argument string.
          if (((JobsWindowViewModel)DataContext).Jobs.Count > 0)
          {
            string jobsText = "";
            proxiedFilesPath = System.IO.Path.GetTempPath() + "\\files.txt";
            foreach (JobData job in ((JobsWindowViewModel)DataContext).Jobs)
            {
              jobsText += job.Path + "|";
            }
            System.IO.File.WriteAllText(proxiedFilesPath, jobsText.Substring(0, jobsText.Length - 1));
          }

          new CustomMessageBox(Window.GetWindow(this), Localization.Manager.Instance.GetLocalizedString("GlobalApplicationName"),
            Localization.Manager.Instance.GetLocalizedString("ApplicationRestartMessage"), AlvavexMessageBoxIcon.Information, AlvavexMessageBoxButtons.OneButton).ShowDialog();

          SettingsManager.Instance.Reload();
          // The running executable is started again, with --ProxiedFiles pointing at the list file
          // when one was written, and the current instance then shuts down.
          System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, String.IsNullOrWhiteSpace(proxiedFilesPath) ? "" : "--ProxiedFiles \"" + proxiedFilesPath +"\"");
          Application.Current.Shutdown();
          #endregion
        }

        // A changed username triggers a new login check. The save button stays locked until it
        // finishes, because the finally block runs only after the await.
        if (userUpdated)
        {
          await ((JobsWindowViewModel)DataContext).CheckLogin();
        }
      }
      finally
      {
        CanSaveSettingsClick = true;
      }
    }

    private string GetCurrentServer()
    {
      // A custom entry or no selection matches no known server, so the stored BaseURL is kept and
      // serverSwitched stays false.
      string SelectedServer = ComboBoxServer.SelectedItem as string;
      if (SelectedServer == EnumUtils.GetEnumDescription(KnownServers.FB_DE))
        return "https://letter-backend.example/service/";
      else if (SelectedServer == EnumUtils.GetEnumDescription(KnownServers.FB_ES))
        return "https://letter-es.example/";
      else if (SelectedServer == EnumUtils.GetEnumDescription(KnownServers.FB_DATEV))
        return "https://letter-backend.example/service-partner/";
      else
        return this.Manager.Settings.BaseURL;
    }

    private void TextBoxPortPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Blocks any typed text that contains a non-digit, so only digits reach the port box.
      e.Handled = NonDigits.IsMatch(e.Text);
    }

    private void TextBoxPortPasting(object sender, DataObjectPastingEventArgs e)
    {
      // A paste goes through only when it carries string data made only of digits; anything else,
      // including non-text data, is cancelled.
      if (e.DataObject.GetDataPresent(typeof(String)))
      {
        String text = (String)e.DataObject.GetData(typeof(String));
        if (!NonDigits.IsMatch(text))
          return;
      }
      e.CancelCommand();
    }

    private void LanguageListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The flag is set before the early return below, and the finally block clears it on every
      // path.
      if (IgnoreLanguageChange)
        return;
      try
      {
        IgnoreLanguageChange = true;
        string newLanguage = GetCurrentLanguageLetters();
        if (newLanguage == CurrentLanguage)
          return;
        CurrentLanguage = newLanguage;
        // The list is rebuilt after the culture switch so its item texts appear in the new
        // language; setting the index again raises SelectionChanged, which the flag ignores. The
        // description counter is refreshed too so that its label follows the language.
        Localization.Manager.Instance.ChangeLanguage(System.Globalization.CultureInfo.GetCultureInfo(newLanguage));
        LanguageList.ItemsSource = new ObservableCollection<string>(EnumUtils.GetEnumerableOf<Localization.Languages>());
        LanguageList.SelectedIndex = GetCurrentLanguageIndex(newLanguage);
        UserDescriptionTextChanged(null, null);
        LanguageChanged = true;
      }
      finally
      {
        IgnoreLanguageChange = false;
      }
    }

    private void UserDescriptionTextChanged(object sender, TextChangedEventArgs e)
    {
      // Example: with MaxLength 100 and 99 characters typed, 1 is left and the singular key
      // GlobalCharAvailable is used; any other count uses GlobalCharsAvailable.
      int charsLeft = TextBoxDescription.MaxLength - TextBoxDescription.Text.Length;
      string plural = (charsLeft == 1 ? "" : "s");
      TextBoxDescriptionRemainingChars.Content = charsLeft + " " + Localization.Manager.Instance.GetLocalizedString("GlobalChar" + plural + "Available");
    }

    private void ExploreBackupPathClick(object sender, RoutedEventArgs e)
    {
      FolderBrowser folder = new FolderBrowser();
      // Choosing a folder also switches backups on; cancelling leaves both the checkbox and the
      // path unchanged.
      if (folder.ShowDialog(null, false) == true)
      {
        BackupEnabled.IsChecked = true;
        BrowsePath.Text = folder.ResultPath;
      }
    }
  }
}
