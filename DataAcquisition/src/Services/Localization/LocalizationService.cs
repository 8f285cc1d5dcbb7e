/*
 * Looks texts up in a static table keyed first by culture name, then by text key, through one
 * shared instance. Setting CurrentCulture raises change notifications for the culture and for the
 * indexer, so bindings that read texts through the indexer refresh after a language switch. The
 * offered languages come from the table's own keys. A culture without a table falls back to
 * English as a whole, while a missing key comes back as the key itself in any language.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace DataAcquisition.Services.Localization
{
    /// <summary>
    /// The application's texts in English, French, Spanish and German. A key without a text comes
    /// back as the key itself, so callers never get null.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Four cultures, each with the same eighteen keys; entries containing {0} carry a
        /// placeholder left for the caller to fill. A key added to one language only shows up as
        /// its own name in the others, since there is no per-key fallback to English.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>
        {
            ["en-US"] = new Dictionary<string, string>
            {
                ["DaBrowseTdmsFolderDescription"] = "Select the default TDMS folder",
                ["DaBrowseExportFolderDescription"] = "Select the export folder",
                ["DaUpdateAvailable"] = "Version {0} available",
                ["DaCheckingForUpdates"] = "Checking for updates…",
                ["DaUpdateAvailableTitle"] = "Update Available",
                ["DaUpdateAvailableMessage"] = "Version {0} is available. Install now?",
                ["DaUpToDate"] = "Version {0} is up to date.",
                ["DaNoUpdateTitle"] = "No Update Available",
                ["DaNoUpdateMessage"] = "Version {0} is the latest version.",
                ["DaUpdateServerUnreachable"] = "Could not reach the update server. Check your network connection.",
                ["DaConnectionErrorTitle"] = "Connection Error",
                ["DaCheckFailedStatus"] = "Update check failed.",
                ["DaUpdaterLaunchErrorTitle"] = "Updater Error",
                ["DaUpdaterLaunchErrorMessage"] = "Could not launch the updater:\n{0}",
                ["DaUpdaterNotFoundTitle"] = "Updater Not Found",
                ["DaUpdaterNotFoundMessage"] = "SolriVikUpdater.exe was not found in the application folder.",
                ["DaCheckUpdatesButton"] = "Check for Updates",
                ["DaInstallUpdateButton"] = "Install Update",
            },
            ["fr-FR"] = new Dictionary<string, string>
            {
                ["DaBrowseTdmsFolderDescription"] = "Sélectionner le dossier TDMS par défaut",
                ["DaBrowseExportFolderDescription"] = "Sélectionner le dossier d'export",
                ["DaUpdateAvailable"] = "Version {0} disponible",
                ["DaCheckingForUpdates"] = "Recherche de mises à jour…",
                ["DaUpdateAvailableTitle"] = "Mise à jour disponible",
                ["DaUpdateAvailableMessage"] = "La version {0} est disponible. L'installer maintenant ?",
                ["DaUpToDate"] = "La version {0} est à jour.",
                ["DaNoUpdateTitle"] = "Aucune mise à jour",
                ["DaNoUpdateMessage"] = "La version {0} est la plus récente.",
                ["DaUpdateServerUnreachable"] = "Impossible de joindre le serveur de mise à jour. Vérifiez votre connexion réseau.",
                ["DaConnectionErrorTitle"] = "Erreur de connexion",
                ["DaCheckFailedStatus"] = "Échec de la recherche de mises à jour.",
                ["DaUpdaterLaunchErrorTitle"] = "Erreur du programme de mise à jour",
                ["DaUpdaterLaunchErrorMessage"] = "Impossible de lancer le programme de mise à jour :\n{0}",
                ["DaUpdaterNotFoundTitle"] = "Programme de mise à jour introuvable",
                ["DaUpdaterNotFoundMessage"] = "SolriVikUpdater.exe est introuvable dans le dossier de l'application.",
                ["DaCheckUpdatesButton"] = "Rechercher des mises à jour",
                ["DaInstallUpdateButton"] = "Installer la mise à jour",
            },
            ["es-ES"] = new Dictionary<string, string>
            {
                ["DaBrowseTdmsFolderDescription"] = "Seleccione la carpeta TDMS predeterminada",
                ["DaBrowseExportFolderDescription"] = "Seleccione la carpeta de exportación",
                ["DaUpdateAvailable"] = "Versión {0} disponible",
                ["DaCheckingForUpdates"] = "Buscando actualizaciones…",
                ["DaUpdateAvailableTitle"] = "Actualización disponible",
                ["DaUpdateAvailableMessage"] = "La versión {0} está disponible. ¿Instalarla ahora?",
                ["DaUpToDate"] = "La versión {0} está actualizada.",
                ["DaNoUpdateTitle"] = "No hay actualizaciones",
                ["DaNoUpdateMessage"] = "La versión {0} es la más reciente.",
                ["DaUpdateServerUnreachable"] = "No se pudo contactar con el servidor de actualizaciones. Compruebe su conexión de red.",
                ["DaConnectionErrorTitle"] = "Error de conexión",
                ["DaCheckFailedStatus"] = "Error al buscar actualizaciones.",
                ["DaUpdaterLaunchErrorTitle"] = "Error del actualizador",
                ["DaUpdaterLaunchErrorMessage"] = "No se pudo iniciar el actualizador:\n{0}",
                ["DaUpdaterNotFoundTitle"] = "Actualizador no encontrado",
                ["DaUpdaterNotFoundMessage"] = "No se encontró SolriVikUpdater.exe en la carpeta de la aplicación.",
                ["DaCheckUpdatesButton"] = "Buscar actualizaciones",
                ["DaInstallUpdateButton"] = "Instalar actualización",
            },
            ["de-DE"] = new Dictionary<string, string>
            {
                ["DaBrowseTdmsFolderDescription"] = "Standard-TDMS-Ordner auswählen",
                ["DaBrowseExportFolderDescription"] = "Exportordner auswählen",
                ["DaUpdateAvailable"] = "Version {0} verfügbar",
                ["DaCheckingForUpdates"] = "Suche nach Updates…",
                ["DaUpdateAvailableTitle"] = "Update verfügbar",
                ["DaUpdateAvailableMessage"] = "Version {0} ist verfügbar. Jetzt installieren?",
                ["DaUpToDate"] = "Version {0} ist aktuell.",
                ["DaNoUpdateTitle"] = "Kein Update verfügbar",
                ["DaNoUpdateMessage"] = "Version {0} ist die neueste Version.",
                ["DaUpdateServerUnreachable"] = "Der Update-Server ist nicht erreichbar. Prüfen Sie Ihre Netzwerkverbindung.",
                ["DaConnectionErrorTitle"] = "Verbindungsfehler",
                ["DaCheckFailedStatus"] = "Suche nach Updates fehlgeschlagen.",
                ["DaUpdaterLaunchErrorTitle"] = "Updater-Fehler",
                ["DaUpdaterLaunchErrorMessage"] = "Der Updater konnte nicht gestartet werden:\n{0}",
                ["DaUpdaterNotFoundTitle"] = "Updater nicht gefunden",
                ["DaUpdaterNotFoundMessage"] = "SolriVikUpdater.exe wurde im Anwendungsordner nicht gefunden.",
                ["DaCheckUpdatesButton"] = "Nach Updates suchen",
                ["DaInstallUpdateButton"] = "Update installieren",
            },
        };

        // Declared after the texts, which the constructor reads.
        public static LocalizationService Instance { get; } = new LocalizationService();

        /// <summary>
        /// The start language is English whatever the system culture is; it changes only through
        /// CurrentCulture, SwitchLanguage or SetLanguage.
        /// </summary>
        private CultureInfo _currentCulture = new CultureInfo("en-US");

        /// <summary>
        /// Private, so Instance is the only object; it derives AvailableCultures from the table, so
        /// adding a culture block to _texts is enough to offer that language.
        /// </summary>
        private LocalizationService()
        {
            AvailableCultures = new Dictionary<string, CultureInfo>();
            foreach (string name in _texts.Keys)
                AvailableCultures[name] = new CultureInfo(name);
        }

        /// <summary>
        /// Raised only by the CurrentCulture setter.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The text of the key in the current language (English for a culture without texts), or
        /// the key when it has no text.
        /// </summary>
        public string this[string key]
        {
            get
            {
                // Matched by exact culture name: a culture such as fr-CA, absent from the table,
                // gets the English texts, not the French ones.
                if (!_texts.TryGetValue(_currentCulture.Name, out Dictionary<string, string>? texts))
                    texts = _texts["en-US"];
                // Example: with de-DE current, "DaNoUpdateTitle" gives "Kein Update verfügbar",
                // and an unknown key "DaFoo" comes back as "DaFoo".
                return texts.TryGetValue(key, out string? text) ? text : key;
            }
        }

        /// <summary>
        /// Keyed by the same names as _texts; SwitchLanguage accepts only names found here.
        /// </summary>
        public Dictionary<string, CultureInfo> AvailableCultures { get; }

        public CultureInfo CurrentCulture
        {
            get => _currentCulture;
            set
            {
                // No equality check, so assigning the same culture again still raises both events;
                // a culture outside AvailableCultures is taken as well and then reads the English
                // texts.
                _currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCulture)));
                // "Item[]" is the name WPF data binding uses for the indexer, so every binding to
                // this[...] reads its text again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// Switches to one of the available cultures; any other name leaves the language as it is.
        /// </summary>
        public void SwitchLanguage(string cultureName)
        {
            // The default dictionary comparer is case-sensitive: "fr-FR" switches, while "fr-fr"
            // or "fr" leaves the language unchanged and raises nothing.
            if (AvailableCultures.TryGetValue(cultureName, out CultureInfo? culture))
                CurrentCulture = culture;
        }

        /// <summary>
        /// Behaves exactly like SwitchLanguage, under a second name.
        /// </summary>
        public void SetLanguage(string language)
        {
            SwitchLanguage(language);
        }
    }
}
