namespace FairbrieftClient.UI.Localization
{
    /// <summary>
    /// A description given as a resource key; Description reads its text in the current language.
    /// </summary>
    public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public DescriptionAttribute(string Key) : base(Key)
        {
        }

        public override string Description => Manager.Instance.GetLocalizedString(DescriptionValue);
    }
}
