namespace DataReporting.ViewModels
{
    /// <summary>
    /// Represents one named feature line.
    /// Name is the full label; IsEnabled tells whether the feature is available.
    /// </summary>
    public class DrFeatureItem
    {
        public string Name { get; }
        public bool IsEnabled { get; }

        /// <summary>
        /// Immutable pair; both values are fixed at construction.
        /// </summary>
        public DrFeatureItem(string name, bool isEnabled)
        {
            Name = name;
            IsEnabled = isEnabled;
        }
    }
}
