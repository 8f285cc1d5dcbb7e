namespace DataAcquisition.ViewModels
{
    /// <summary>
    /// A language offered in the settings: culture code and display name.
    /// </summary>
    public class LanguageItem
    {
        public string Code { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }
}
