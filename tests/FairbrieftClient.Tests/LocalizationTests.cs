using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using FairbrieftClient.Properties;
using FairbrieftClient.UI;
using FairbrieftClient.UI.Localization;
using Xunit;

namespace FairbrieftClient.Tests
{
    /// <summary>
    /// Tests that change process-wide state (the language, environment variables) run alone.
    /// </summary>
    [CollectionDefinition(nameof(ProcessStateCollection), DisableParallelization = true)]
    public class ProcessStateCollection
    {
    }

    /// <summary>
    /// The texts of Properties.Resources (en neutral, de and es satellites) through
    /// Localization.Manager and EnumUtils. Each test puts the language back as it found it.
    /// </summary>
    [Collection(nameof(ProcessStateCollection))]
    public class LocalizationTests : IDisposable
    {
        private readonly CultureInfo PreviousResourcesCulture = Resources.Culture;
        private readonly CultureInfo PreviousUICulture = Thread.CurrentThread.CurrentUICulture;
        private readonly CultureInfo PreviousDefaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;

        public void Dispose()
        {
            Resources.Culture = PreviousResourcesCulture;
            Thread.CurrentThread.CurrentUICulture = PreviousUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = PreviousDefaultUICulture;
        }

        [Fact]
        public void ManagerGivesTextOfEachLanguageAfterChangeLanguage()
        {
            var Changed = new List<string>();
            Manager.Instance.PropertyChanged += (Sender, Args) => Changed.Add(Args.PropertyName);

            Manager.Instance.ChangeLanguage(CultureInfo.GetCultureInfo("de"));
            Assert.Equal("Deutsch", Manager.Instance.GetLocalizedString("LanguagesGerman"));
            Manager.Instance.ChangeLanguage(CultureInfo.GetCultureInfo("es"));
            Assert.Equal("Alemán", Manager.Instance.GetLocalizedString("LanguagesGerman"));
            Manager.Instance.ChangeLanguage(CultureInfo.GetCultureInfo("en"));
            // The XAML binds to the indexer and listens for "Item[]".
            Assert.Equal("German", Manager.Instance["LanguagesGerman"]);
            Assert.Equal(new[] { "Item[]", "Item[]", "Item[]" }, Changed);
        }

        [Fact]
        public void ManagerFollowsThreadCultureSetAtStart()
        {
            // App.AppMain sets only the thread's culture; Resources.Culture is still unset then.
            Resources.Culture = null;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("es");

            Assert.Equal("Alemán", Manager.Instance.GetLocalizedString("LanguagesGerman"));
        }

        [Fact]
        public void EnumDescriptionIsLocalizedTextOrEmpty()
        {
            Manager.Instance.ChangeLanguage(CultureInfo.GetCultureInfo("de"));

            Assert.Equal("Der Brief konnte nicht hochgeladen werden.", EnumUtils.GetEnumDescription(JobState.CannotUpload));
            Assert.Equal("", EnumUtils.GetEnumDescription(JobState.AwaitingUpload));
        }

        [Fact]
        public void LanguageListNamesTheLanguagesInIndexOrder()
        {
            // SettingsMask's language list: index 0 es, 1 de, 2 en.
            Manager.Instance.ChangeLanguage(CultureInfo.GetCultureInfo("de"));

            Assert.Equal(new[] { "Spanisch", "Deutsch", "Englisch" }, EnumUtils.GetEnumerableOf<Languages>());
        }
    }
}
