using System;
using System.Linq;
using System.Windows;
using DataAcquisition.Helpers;

namespace DataAcquisition.Services.Themes
{
    /// <summary>
    /// Merges one of the theme dictionaries (Light, Dark, Blue) into the application's resources,
    /// replacing the one merged before.
    /// </summary>
    public class ThemeManager
    {
        private static readonly string[] _themeNames = { "Light", "Dark", "Blue" };

        private ResourceDictionary? _currentTheme;

        public static ThemeManager Instance { get; } = new ThemeManager();

        /// <summary>
        /// The theme applied last; null until one has been applied.
        /// </summary>
        public string? CurrentThemeName { get; private set; }

        /// <summary>
        /// Does nothing without a running application; an unknown name leaves the current theme.
        /// </summary>
        public void ApplyTheme(string themeName)
        {
            Application app = Application.Current;
            if (app == null)
                return;

            if (!_themeNames.Contains(themeName))
            {
                DebugHelper.Log(DebugLevel.Warning, "ThemeManager", $"Unknown theme '{themeName}'");
                return;
            }

            var theme = new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/DataAcquisition;component/src/Themes/{themeName}.xaml")
            };
            if (_currentTheme != null)
                app.Resources.MergedDictionaries.Remove(_currentTheme);
            app.Resources.MergedDictionaries.Add(theme);
            _currentTheme = theme;
            CurrentThemeName = themeName;
        }
    }
}
