/*
 * Static logging facility that filters each message by a minimum level, a set of muted categories
 * and a set of levels routed to a daily log file, and writes accepted messages only to that file.
 * InitializeFileLogging picks a directory, opens the day's file through InitializeDailyLogFile,
 * prunes old files and starts a periodic flush timer. Log and LogException then append lines,
 * switching to a new file when the date changes. Writer, file-level set and session flags are
 * shared static state under one lock, and session start and end blocks bracket each period a
 * writer is open. Most level setters put Error and Critical back into the file set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace DataAcquisition.Helpers
{
    /// <summary>
    /// Système de debug hybride avec Level filtering + Category filtering + File logging + SESSION tracking.
    ///
    /// File logging limité aux niveaux Error ET Critical.
    ///
    /// - File logging envoie maintenant Error ET Critical dans le fichier log journalier
    /// - Inclut les stack traces pour les exceptions
    ///
    /// FORMAT LOG FICHIER:
    ///   HH:mm:ss.fff 🔥 [Category] Message
    ///   - Chaque LogException = trace complète incluse
    /// </summary>
    public static class DebugHelper
    {
        #region 🎛️ CONFIGURATION

        /// <summary>
        /// Log and IsEnabled drop a message whose level value is below this before any category or
        /// file check, so raising it removes lower-valued levels from the file as well.
        /// </summary>
        public static DebugLevel MinLevel { get; set; } = DebugLevel.Trace;

        /// <summary>
        /// Categories muted by name, matched case-sensitively through the ordinal comparer, so
        /// "mainwindow" would not match "MainWindow". The set is never edited in place:
        /// SetCategoryEnabled swaps in a new instance. Because "DebugHelper" is listed, this
        /// class's own messages pass Log's gate only when their level is a file level.
        /// </summary>
        private static HashSet<string> _disabledCategories = new HashSet<string>(StringComparer.Ordinal)
        {
            "App",
            "AppSelectionVM", 
            "ApplicationSettingsViewModel",
            "BaseChartSettingsView",
            "BaseChartSettingsViewModel",
            "BaseChartViewModel", 
            "ChannelCacheService", 
            "ChannelConfigItem",
            "ChartRendererFactory", 
            "ChartRenderTimer", 
            "ChartSettingsDialog",
            "ChartViewModelFactory", 
            "ChartWindowView", 
            "DataAcquisitionService",
            "DataBridge", 
            "DockManager", 
            "DebugHelper",
            "FFTChartViewModel", 
            "FFTChartSettingsViewModel", 
            "GeneratorChartViewModel",
            "KeyphasorSynchronizer",
            "MainWindow",
            "MainWindowViewModel",
            "NavigationService",
            "NIDeviceService",
            "OrbitChartSettingsView", 
            "OrbitChartViewModel", 
            "OrbitSignalProcessor",
            "PeakDetector",
            "PanelManagement",
            "PauseManagerService",
            "PowerMeterChartViewModel", 
            "ProjectManagerService", 
            "ProjectSettings",
            "ProcessingEngine", 
            "PowerManagementService",
            "ProcessingPipelineService",
            "RunnerUnbalanceChartViewModel",
            "SignalBroadcaster",
            "StatisticsProcessor",
            "TaskCacheService",
            "TdmsRecordingService",
            "TIFWaveformChartViewModel",
            "TimeChartDirectorRenderer",
            "TimeChartSettingsViewModel",
            "TrendDashboardViewModel",
            "TimeChartViewModel",
            "TimeHistoryChartViewModel",
            "TimeSignalProcessor",
            "TrendChartDirectorRenderer", 
            "TrendChartSettingsViewModel",
            "TrendTableSettingsViewModel", 
            "TrendChartViewModel",
            "TrendTable",
            "TrendTableViewModel",
            "UnifiedCache",
            "VirtualSignalCalculator",
            "WindowLayoutService",
            "WindowManager",
            "WorkspaceViewModel",
            "ZIndex"
        };

        #endregion

        #region 📊 FILE LOGGING - CONFIGURATION

        /// <summary>
        /// Single lock shared by file writes, flushes, writer open and close, file-level edits and
        /// category swaps. Monitor locks are reentrant, so methods that call Log or
        /// InitializeFileLogging while holding it do not deadlock.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Open writer for the current day's file, or null when closed. AutoFlush is off, so lines
        /// sit in its buffer until Flush, the timer or a separator block writes them out.
        /// </summary>
        private static StreamWriter _logFileWriter = null;
        private static string _currentLogDirectory = null;
        private static string _currentLogFilePath = null;
        /// <summary>
        /// True only after a writer was opened successfully; Log routes nothing to the file while
        /// it is false. ShutdownFileLogging and ReconfigureLogging clear it before closing.
        /// </summary>
        private static bool _fileLogEnabled = false;
        /// <summary>
        /// Stays true after ShutdownFileLogging; ReconfigureLogging uses it to choose between a
        /// first-time InitializeFileLogging and a directory switch.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Date of the open file, which CheckDayChange compares with DateTime.Today to detect
        /// midnight.
        /// </summary>
        private static DateTime _currentLogDate = DateTime.MinValue;

        // Variables pour le tracking de session
        private static DateTime _sessionStartTime = DateTime.MinValue;
        /// <summary>
        /// Pairs the session blocks: a start block is written only while false and an end block
        /// only while true, so repeated opens or closes never duplicate them.
        /// </summary>
        private static bool _sessionActive = false;

        // Performance: AutoFlush désactivé + flush périodique en background
        private const int FLUSH_INTERVAL_MS = 2000;
        /// <summary>
        /// Thread-pool timer calling Flush every FLUSH_INTERVAL_MS; StartFlushTimer disposes any
        /// previous one first, so only one runs.
        /// </summary>
        private static Timer _flushTimer = null;

        // Fichier log limité aux niveaux Error ET Critical (par défaut)
        // Vous pouvez ajouter/retirer des niveaux via les méthodes dédiées
        private static readonly HashSet<DebugLevel> _fileLogLevels = new HashSet<DebugLevel>
        {
            DebugLevel.Error,       // ❌ Erreurs récupérables
            DebugLevel.Critical     // 🔥 Erreurs critiques
        };

        // Niveaux pour le mode "détaillé" (pour référence/restauration)
        private static readonly HashSet<DebugLevel> _detailedLogLevels = new HashSet<DebugLevel>
        {
            DebugLevel.Info,
            DebugLevel.Warning,
            DebugLevel.Error,
            DebugLevel.Critical,
            DebugLevel.Debug
        };

        /// <summary>
        /// Chemin du répertoire de logs actuel
        /// </summary>
        public static string CurrentLogDirectory => _currentLogDirectory;

        /// <summary>
        /// Chemin complet du fichier log en cours
        /// </summary>
        public static string CurrentLogFilePath => _currentLogFilePath;

        /// <summary>
        /// État du file logging (activé ou non)
        /// </summary>
        public static bool IsFileLoggingEnabled => _fileLogEnabled;

        /// <summary>
        /// Niveaux de log actuels envoyés dans le fichier
        /// </summary>
        public static IEnumerable<DebugLevel> CurrentFileLogLevels => _fileLogLevels.ToList();

        #endregion

        #region 🎯 PUBLIC API

        /// <summary>
        /// Vérifie si un log est activé pour cette catégorie.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEnabled(string category, DebugLevel level = DebugLevel.Info)
        {
            // Same gate as Log, so true here means Log with the same category and level gets past
            // its early checks; false lets a caller skip building the message.
            if (level < MinLevel) return false;

            // Vérifie si la catégorie est active OU le niveau présent dans le fichier
            bool consoleOk = !_disabledCategories.Contains(category);
            // File routing needs both the enabled flag and the level in _fileLogLevels, which
            // starts as Error and Critical.
            bool fileOk = _fileLogEnabled && _fileLogLevels.Contains(level);

            // Either condition is enough: an unmuted category passes even when its level never
            // reaches the file.
            return consoleOk || fileOk;
        }

        /// <summary>
        /// Méthode Log principale - AVEC filtrage hybride + File logging.
        ///
        /// File logging respecte maintenant _fileLogLevels (Error + Critical).
        /// </summary>
        public static void Log(
            DebugLevel level,
            string category,
            string message,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            // Étape 1 : Vérifie si le log est activé
            if (level < MinLevel) return;

            // An unmuted category only keeps Log from returning here; the sole output below goes
            // through the file branch.
            bool consoleEnabled = !_disabledCategories.Contains(category);
            bool fileEnabled = _fileLogEnabled && _fileLogLevels.Contains(level);

            // Example: category "MainWindow" is muted and the level is Info while the file set is
            // Error and Critical, so both flags are false and the call ends here before any
            // formatting.
            if (!consoleEnabled && !fileEnabled) return;

            // Étape 2 : Format du timestamp
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");

            // Étape 3 : Emoji selon le niveau
            string levelIcon = GetLevelIcon(level);

            // Étape 4 : Message formaté
            // Pour le fichier: inclure localisation (memberName, lineNumber) dans Debug/Trace
            string fileMessage;
            // Levels at or below Debug in enum order get the caller location appended from the
            // caller-info parameters, for instance "(Load:42)"; higher levels omit it.
            if (level <= DebugLevel.Debug)
            {
                fileMessage = $"{timestamp} {levelIcon} [{category}] {message} ({memberName}:{lineNumber})";
            }
            else
            {
                fileMessage = $"{timestamp} {levelIcon} [{category}] {message}";
            }

            // Étape 5 : Output fichier - respecte maintenant le filtre _fileLogLevels
            if (fileEnabled)
            {
                // Checked before writing, so a message logged just after midnight lands in the new
                // day's file rather than the previous one.
                CheckDayChange();
                WriteToFile(fileMessage);
            }
        }

        #endregion

        #region 🎭 EXTENSIONS POUR COMPATIBILITÉ

        /// <summary>
        /// LogException écrit MAINTENANT dans le fichier si Error est enabled.
        /// Inclut stack trace complète dans le file log.
        /// </summary>
        public static void LogException(string category, Exception ex, string context = "")
        {
            // A null exception logs nothing at all.
            if (ex == null) return;

            // With an empty context the line reads "Exception: <message>"; otherwise the context
            // replaces "Exception" as the prefix.
            string message = string.IsNullOrEmpty(context)
                ? $"Exception: {ex.Message}"
                : $"{context}: {ex.Message}";

            // Log du message principal
            Log(DebugLevel.Error, category, message);

            // Log vers fichier avec stack trace + inner exception
            if (_fileLogEnabled && _fileLogLevels.Contains(DebugLevel.Error))
            {
                // The stack and inner lines go straight to WriteToFile, bypassing Log's filter, so
                // this repeats the file-level check; they are written whether or not the category
                // is muted.
                CheckDayChange();
                string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
                // StackTrace is null for an exception that was never thrown, which leaves this
                // line ending after "Stack: ". Both extra lines share one timestamp.
                WriteToFile($"{timestamp} ❌ [{category}] Stack: {ex.StackTrace}");

                if (ex.InnerException != null)
                {
                    // Only the first inner exception is written; deeper InnerException chains are
                    // not followed. The embedded newline puts its stack on a second, indented
                    // line.
                    WriteToFile($"{timestamp} ❌ [{category}] Inner: {ex.InnerException.Message}\n   {ex.InnerException.StackTrace}");
                }
            }
        }

        #endregion

        #region ⚙️ CONFIGURATION RUNTIME

        /// <summary>
        /// Replaces the disabled-category set with a changed copy under _fileLock, so that Log and
        /// IsEnabled, which read it without the lock, never see a set being changed.
        /// </summary>
        public static void SetCategoryEnabled(string category, bool enabled)
        {
            lock (_fileLock)
            {
                // Copied with the same ordinal comparer, so matching stays case-sensitive after
                // the swap; adding a present name or removing an absent one leaves the copy
                // unchanged.
                var categories = new HashSet<string>(_disabledCategories, StringComparer.Ordinal);
                if (enabled)
                    categories.Remove(category);
                else
                    categories.Add(category);
                _disabledCategories = categories;
            }

            // Logged outside the lock under the muted "DebugHelper" category, so it reaches the
            // file only if Info is a file level.
            Log(DebugLevel.Info, "DebugHelper",
                $"Catégorie '{category}' {(enabled ? "activée" : "désactivée")}");
        }

        /// <summary>
        /// Active le logging détaillé (Info, Warning, Error, Critical, Debug) dans le fichier.
        /// </summary>
        public static void EnableDetailedLogging()
        {
            lock (_fileLock)
            {
                // After the refill the file also receives Info, Warning and Debug; Trace stays out
                // because the detailed set does not contain it.
                _fileLogLevels.Clear();
                foreach (var level in _detailedLogLevels)
                {
                    _fileLogLevels.Add(level);
                }
                // Called while holding the lock; the nested locks in CheckDayChange and
                // WriteToFile re-enter it. Info is now a file level, so this confirmation reaches
                // the file.
                Log(DebugLevel.Info, "DebugHelper", 
                    $"✅ Detailed logging ENABLED: {string.Join(", ", _fileLogLevels.OrderBy(l => l))}");
            }
        }

        /// <summary>
        /// Désactive le logging détaillé - fichier envoie maintenant
        /// SEULEMENT Error et Critical (mode production).
        /// </summary>
        public static void DisableDetailedLogging()
        {
            lock (_fileLock)
            {
                _fileLogLevels.Clear();
                // Toujours garder Error et Critical
                _fileLogLevels.Add(DebugLevel.Error);
                _fileLogLevels.Add(DebugLevel.Critical);
                
                // Logged at Error because the file set now holds only Error and Critical; at Info
                // this notice would not reach the file.
                Log(DebugLevel.Error, "DebugHelper",
                    "Detailed logging DISABLED — fichier = Error/Critical uniquement");
            }
        }

        /// <summary>
        /// Ajoute un niveau aux logs fichier.
        /// </summary>
        public static void AddFileLogLevel(DebugLevel level)
        {
            lock (_fileLock)
            {
                // HashSet.Add returns false for a level already present, so a duplicate add logs
                // nothing.
                if (_fileLogLevels.Add(level))
                {
                    Log(DebugLevel.Info, "DebugHelper", $"➕ Niveau ajouté: {level}");
                }
            }
        }

        /// <summary>
        /// Retire un niveau des logs fichier.
        /// Error et Critical ne peuvent pas être retirés s'il ne reste que deux niveaux.
        /// </summary>
        public static void RemoveFileLogLevel(DebugLevel level)
        {
            lock (_fileLock)
            {
                // Example: with {Info, Error, Critical}, removing Error is allowed because three
                // levels remain and leaves {Info, Critical}; a later removal of Critical is
                // refused because only two remain. Removing Info from {Error, Critical} skips this
                // guard, finds nothing and logs nothing.
                if (level == DebugLevel.Error || level == DebugLevel.Critical)
                {
                    if (_fileLogLevels.Count <= 2)
                    {
                        Log(DebugLevel.Warning, "DebugHelper",
                            $"⚠\uFE0F Impossible de retirer {level} — minimum Error+Critical requis");
                        return;
                    }
                }

                if (_fileLogLevels.Remove(level))
                {
                    Log(DebugLevel.Info, "DebugHelper", $"➖ Niveau retiré: {level}");
                }
            }
        }

        /// <summary>
        /// Définit TOUS les niveaux envoyés dans le fichier.
        /// Error et Critical sont toujours inclus (sécurité).
        /// </summary>
        public static void SetFileLogLevels(params DebugLevel[] levels)
        {
            lock (_fileLock)
            {
                // An empty argument list leaves just Error and Critical after EnsureMinimumLevels;
                // duplicate arguments collapse in the set.
                _fileLogLevels.Clear();
                foreach (var level in levels)
                {
                    _fileLogLevels.Add(level);
                }
                // Toujours garantir Error + Critical
                EnsureMinimumLevels();
                Log(DebugLevel.Info, "DebugHelper",
                    $"📊 File log levels: {string.Join(", ", _fileLogLevels.OrderBy(l => l))}");
            }
        }

        /// <summary>
        /// Vérifie si un niveau spécifique est envoyé dans le fichier.
        /// </summary>
        public static bool IsFileLogLevelEnabled(DebugLevel level)
        {
            // The same membership test Log applies to the live set.
            return _fileLogLevels.Contains(level);
        }

        /// <summary>
        /// Garantir que Error et Critical sont toujours présents.
        /// </summary>
        private static void EnsureMinimumLevels()
        {
            // Add is a no-op for a level already present, so this can run after any refill.
            _fileLogLevels.Add(DebugLevel.Error);
            _fileLogLevels.Add(DebugLevel.Critical);
        }

        #endregion

        #region 📁 FILE LOGGING - METHODS

        /// <summary>
        /// Initialise la sauvegarde des logs dans un fichier avec gestion SESSION.
        ///
        /// SMART INIT:
        /// - Si même directory ET déjà initialisé → rien ne change (fichier recréé s'il a disparu)
        /// - Si directory différente OU pas initialisé → FERME l'ancien, CRÉE le nouveau
        /// - Appels successifs sans paramètre → pas de fermeture inutile
        /// </summary>
        public static void InitializeFileLogging(string logDirectory = null)
        {
            try
            {
                lock (_fileLock)
                {
                    // No argument, null or whitespace falls back to DataAcquisition\Logs under the
                    // roaming application data folder; any other value is trimmed, so " C:\Logs "
                    // and "C:\Logs" count as the same directory.
                    string newLogDirectory = string.IsNullOrWhiteSpace(logDirectory)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                      "DataAcquisition", "Logs")
                        : logDirectory.Trim();

                    // Plain string comparison: "C:\Logs" and "C:\Logs\" count as different and
                    // force a reopen.
                    bool directoryChanged = _currentLogDirectory != newLogDirectory;

                    // Si déjà fonctionnel ET même directory, on arrête
                    if (_isInitialized && _fileLogEnabled && !directoryChanged)
                    {
                        // Même directory, déjà monté → juste vérifier que le fichier existe encore
                        if (!File.Exists(_currentLogFilePath))
                        {
                            // Dropping the writer reference lets InitializeDailyLogFile open a
                            // fresh file instead of returning early on a matching path; clearing
                            // _sessionActive lets the new file get a session start block.
                            _logFileWriter = null;
                            _sessionActive = false;
                            InitializeDailyLogFile();
                        }
                        // Same directory and already open: the timer, the cleanup and the writer
                        // are left as they are.
                        return;
                    }

                    // Directory changée ou pas initialisé → fermer l'ancien
                    if (_fileLogEnabled && _logFileWriter != null)
                    {
                        // The end block goes only to the old directory's file; with an unchanged
                        // directory the writer is just closed, and the reopened file still gets a
                        // new start block because closing clears _sessionActive.
                        if (directoryChanged)
                        {
                            WriteSessionEndSeparator();
                        }
                        FlushAndCloseWriter();
                    }

                    _currentLogDirectory = newLogDirectory;

                    // CreateDirectory also creates any missing parent folders.
                    if (!Directory.Exists(_currentLogDirectory))
                    {
                        Directory.CreateDirectory(_currentLogDirectory);
                    }

                    InitializeDailyLogFile();
                    // Runs only after _currentLogDirectory is set, since it scans that folder;
                    // files dated more than 30 days before today are deleted.
                    CleanupOldLogs(30);
                    // Restarted on every full initialization, replacing any earlier timer.
                    StartFlushTimer();
                }
            }
            catch (Exception)
            {
                // Any failure, such as an unwritable directory, turns file logging off without a
                // message; the next InitializeFileLogging call starts over because _isInitialized
                // is false.
                _fileLogEnabled = false;
                _isInitialized = false;
                _sessionActive = false;
            }
        }

        /// <summary>
        /// Moves logging to another directory, closing the current file with an end block first; a
        /// directory equal to the current one after trimming changes nothing.
        /// </summary>
        public static void ReconfigureLogging(string newLogDirectory)
        {
            // Before the first successful initialization this is simply InitializeFileLogging with
            // the given directory.
            if (!_isInitialized)
            {
                InitializeFileLogging(newLogDirectory);
                return;
            }

            try
            {
                lock (_fileLock)
                {
                    // A null argument throws here and ends in the catch below; an empty string
                    // differs from the current directory and makes InitializeFileLogging fall back
                    // to the default folder.
                    string newDirectory = newLogDirectory.Trim();
                    if (_currentLogDirectory == newDirectory) return;

                    // The old session is ended and _fileLogEnabled cleared before the nested call,
                    // so InitializeFileLogging skips its own close step and goes straight to the
                    // new directory.
                    WriteSessionEndSeparator();
                    FlushAndCloseWriter();
                    _fileLogEnabled = false;

                    // Runs inside this lock; reentrancy lets the nested call take it again.
                    InitializeFileLogging(newDirectory);
                }
            }
            catch (Exception ex)
            {
                // Reaches the file only if a writer is open again at this point.
                Log(DebugLevel.Error, "DebugHelper", $"❌ Erreur reconfiguration: {ex.Message}");
            }
        }

        /// <summary>
        /// Stops the flush timer and closes the current file with an end block; any exception is
        /// swallowed.
        /// </summary>
        public static void ShutdownFileLogging()
        {
            try
            {
                lock (_fileLock)
                {
                    // Cleared first so Log stops routing to the file before the writer closes; as
                    // a result the closing Log call below does not reach the file.
                    _fileLogEnabled = false;
                    // _isInitialized stays true, yet a later InitializeFileLogging for the same
                    // directory still reopens because _fileLogEnabled is false.
                    StopFlushTimer();

                    WriteSessionEndSeparator();
                    FlushAndCloseWriter();

                    Log(DebugLevel.Info, "DebugHelper", "✅ File logging arrêté");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens, or keeps, the writer for today's file in _currentLogDirectory; every caller
        /// already holds _fileLock.
        /// </summary>
        private static void InitializeDailyLogFile()
        {
            try
            {
                _currentLogDate = DateTime.Today;
                // The name is DataAcquisition_ plus the date as yyyyMMdd, the pattern
                // CleanupOldLogs and GetLogFileForDate rely on.
                string logFileName = $"DataAcquisition_{_currentLogDate:yyyyMMdd}.log";
                _currentLogFilePath = Path.Combine(_currentLogDirectory, logFileName);

                // Tested before the writer is created, because opening in append mode creates the
                // file and would hide that it is new.
                bool isNewFile = !File.Exists(_currentLogFilePath);

                if (_logFileWriter != null)
                {
                    // Compares full paths so a writer already on today's file is kept and no
                    // second start block is written.
                    string currentPath = (_logFileWriter.BaseStream as FileStream)?.Name;
                    if (currentPath != null &&
                        Path.GetFullPath(currentPath) == Path.GetFullPath(_currentLogFilePath))
                    {
                        return;
                    }
                }

                FlushAndCloseWriter();

                // Append mode keeps every session of the same day in one file.
                _logFileWriter = new StreamWriter(_currentLogFilePath, append: true, encoding: Encoding.UTF8)
                {
                    AutoFlush = false
                };

                _fileLogEnabled = true;
                _isInitialized = true;

                // The header is written once per day file, while each open adds a session start
                // block.
                if (isNewFile)
                {
                    WriteDailyFileHeader();
                }

                WriteSessionStartSeparator();
            }
            catch (Exception)
            {
                // A failure leaves file logging off, with no message.
                _fileLogEnabled = false;
                _isInitialized = false;
                _sessionActive = false;
            }
        }

        private static void CheckDayChange()
        {
            // Cheap unlocked check on every file write; only the first call after midnight takes
            // the lock, and the second check inside keeps another thread from rotating twice.
            if (_currentLogDate == DateTime.Today) return;

            lock (_fileLock)
            {
                if (_currentLogDate == DateTime.Today) return;

                // Example: a write just after midnight ends the session in the previous day's
                // file, and the new day's file gets its header and a fresh start block.
                WriteSessionEndSeparator();
                FlushAndCloseWriter();
                InitializeDailyLogFile();
            }
        }

        private static void FlushAndCloseWriter()
        {
            // Null when nothing is open, so repeated closes do nothing.
            if (_logFileWriter == null) return;
            // Failures while flushing or closing are swallowed, and the finally block nulls the
            // writer and ends the session flag whatever happened.
            try
            {
                _logFileWriter.Flush();
                _logFileWriter.Close();
                _logFileWriter.Dispose();
            }
            catch { }
            finally { _logFileWriter = null; _sessionActive = false; }
        }

        private static void StartFlushTimer()
        {
            StopFlushTimer();
            // First tick after FLUSH_INTERVAL_MS, then every FLUSH_INTERVAL_MS (2000 ms); the
            // callback runs on a thread-pool thread and takes _fileLock through Flush, so it never
            // interleaves with a write.
            _flushTimer = new Timer(_ => Flush(), null, FLUSH_INTERVAL_MS, FLUSH_INTERVAL_MS);
        }

        private static void StopFlushTimer()
        {
            _flushTimer?.Dispose();
            _flushTimer = null;
        }

        /// <summary>
        /// Public so callers can push buffered lines to disk on demand; with no writer it does
        /// nothing.
        /// </summary>
        public static void Flush()
        {
            lock (_fileLock)
            {
                try { _logFileWriter?.Flush(); }
                catch (Exception) { }
            }
        }

        private static void WriteToFile(string message)
        {
            lock (_fileLock)
            {
                try
                {
                    // Skips a missing writer; write errors are swallowed, so a logging failure
                    // never reaches the caller and the line is dropped.
                    if (_logFileWriter?.BaseStream != null)
                    {
                        _logFileWriter.WriteLine(message);
                    }
                }
                catch (Exception) { }
            }
        }

        #endregion

        #region SESSION TRACKING

        private static void WriteSessionStartSeparator()
        {
            // Needs an open writer and no active session, so reopening an existing day file adds
            // exactly one start block.
            if (_logFileWriter == null || _sessionActive) return;

            _sessionStartTime = DateTime.Now;
            string timestamp = _sessionStartTime.ToString("yyyy-MM-dd HH:mm:ss");

            _logFileWriter.WriteLine();
            _logFileWriter.WriteLine(new string('-', 80));
            _logFileWriter.WriteLine($"SESSION DÉMARRÉE: {timestamp}");
            _logFileWriter.WriteLine(new string('-', 80));
            _logFileWriter.WriteLine();
            // Flushed at once so the start marker is on disk without waiting for the timer.
            _logFileWriter.Flush();

            _sessionActive = true;
        }

        private static void WriteSessionEndSeparator()
        {
            // Only a session that was started gets closed, so a close after a failed open writes
            // nothing.
            if (_logFileWriter == null || !_sessionActive) return;

            DateTime endTime = DateTime.Now;
            string timestamp = endTime.ToString("yyyy-MM-dd HH:mm:ss");

            _logFileWriter.WriteLine();
            _logFileWriter.WriteLine(new string('-', 80));
            _logFileWriter.WriteLine($"SESSION TERMINÉE: {timestamp}");

            // _sessionStartTime is MinValue only before the first session start, and no duration
            // is written then.
            if (_sessionStartTime != DateTime.MinValue)
            {
                TimeSpan duration = endTime - _sessionStartTime;
                // Examples: 90 minutes gives TotalHours 1.5, written "1.5 heures" with the current
                // culture's decimal separator; 200 seconds gives TotalMinutes 3.33, shown as "3
                // minutes"; 45 seconds gives "45 secondes".
                string durationStr = duration.TotalHours >= 1
                    ? $"{duration.TotalHours:F1} heures"
                    : duration.TotalMinutes >= 1
                        ? $"{duration.TotalMinutes:F0} minutes"
                        : $"{duration.TotalSeconds:F0} secondes";
                _logFileWriter.WriteLine($"Durée: {durationStr}");
            }

            _logFileWriter.WriteLine(new string('-', 80));
            _logFileWriter.WriteLine();
            _logFileWriter.Flush();
            _sessionActive = false;
        }

        private static void WriteDailyFileHeader()
        {
            if (_logFileWriter == null) return;

            DateTime now = DateTime.Now;
            // Fixed French culture, so day and month names stay French whatever the machine
            // culture.
            var frenchCulture = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
            string dayName = now.ToString("dddd d MMMM yyyy", frenchCulture);

            _logFileWriter.WriteLine(new string('=', 80));
            _logFileWriter.WriteLine($"FICHIER DE LOG JOURNALIER - {dayName}");
            _logFileWriter.WriteLine(new string('=', 80));
            _logFileWriter.WriteLine($"Créé le: {now:yyyy-MM-dd HH:mm:ss}");
            _logFileWriter.WriteLine($"Application: DataAcquisition");
            // Lists the levels active when the file was created, ordered by enum value; later
            // level changes do not rewrite the header.
            _logFileWriter.WriteLine($"Niveaux fichier: {string.Join(", ", _fileLogLevels.OrderBy(l => l))}");
            _logFileWriter.WriteLine(new string('=', 80));
            _logFileWriter.WriteLine();
            _logFileWriter.Flush();
        }

        #endregion

        #region 📁 FILE MANAGEMENT

        /// <summary>
        /// Deletes dated log files in the current directory that are older than daysToKeep days;
        /// public, so callers can run it with another limit.
        /// </summary>
        public static void CleanupOldLogs(int daysToKeep = 30)
        {
            try
            {
                // Directory.Exists returns false for a null path, so nothing happens before a
                // directory is set.
                if (!Directory.Exists(_currentLogDirectory)) return;

                // Example with daysToKeep 30: the cutoff is midnight 30 days ago, so a file dated
                // exactly then is kept (its date is not below the cutoff) and one dated a day
                // earlier is deleted. With 0, every file before today goes.
                DateTime cutoffDate = DateTime.Now.AddDays(-daysToKeep).Date;

                int deletedCount = 0;
                foreach (var filePath in Directory.GetFiles(_currentLogDirectory, "DataAcquisition_????????.log"))
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    // Takes the last eight characters of the name as the date; names that do not
                    // parse as yyyyMMdd are kept.
                    string dateStr = fileName.Length >= 8
                        ? fileName.Substring(fileName.Length - 8)
                        : null;

                    if (dateStr != null &&
                        DateTime.TryParseExact(dateStr, "yyyyMMdd", null,
                            System.Globalization.DateTimeStyles.None, out DateTime date) &&
                        date < cutoffDate)
                    {
                        // A file that cannot be deleted, for instance one still open, is skipped
                        // and not counted.
                        try { File.Delete(filePath); deletedCount++; }
                        catch { }
                    }
                }

                if (deletedCount > 0)
                {
                    // Info under the muted "DebugHelper" category, so it reaches the file only
                    // when Info is a file level.
                    Log(DebugLevel.Info, "DebugHelper",
                        $"🗑\uFE0F {deletedCount} log(s) supprimé(s) (> {daysToKeep}j)");
                }
            }
            catch (Exception) { }
        }

        public static void OpenLogDirectory()
        {
            try
            {
                if (Directory.Exists(_currentLogDirectory))
                {
                    // Opens the folder in Windows Explorer, and only when the directory exists.
                    Process.Start("explorer.exe", _currentLogDirectory);
                }
                else
                {
                    Log(DebugLevel.Warning, "DebugHelper", "📂 Répertoire logs introuvable");
                }
            }
            catch (Exception ex)
            {
                Log(DebugLevel.Error, "DebugHelper", $"❌ OpenLogDirectory: {ex.Message}");
            }
        }

        public static List<string> GetLogFiles()
        {
            var files = new List<string>();
            try
            {
                if (Directory.Exists(_currentLogDirectory))
                {
                    // Full paths of every matching file; for names of the DataAcquisition_yyyyMMdd
                    // form the sort is chronological. The list is empty if the directory is unset,
                    // missing or unreadable.
                    files.AddRange(Directory.GetFiles(_currentLogDirectory,
                        "DataAcquisition_*.log"));
                    files.Sort();
                }
            }
            catch (Exception) { }

            return files;
        }

        public static string GetCurrentDayLogFile()
        {
            // Null before any directory is set; the path is built for today even if the file does
            // not exist yet, whereas GetLogFileForDate returns null for a missing file.
            if (string.IsNullOrEmpty(_currentLogDirectory)) return null;
            string dateStr = DateTime.Today.ToString("yyyyMMdd");
            return Path.Combine(_currentLogDirectory, $"DataAcquisition_{dateStr}.log");
        }

        public static string GetLogFileForDate(DateTime date)
        {
            if (string.IsNullOrEmpty(_currentLogDirectory)) return null;
            string dateStr = date.ToString("yyyyMMdd");
            string filePath = Path.Combine(_currentLogDirectory, $"DataAcquisition_{dateStr}.log");
            // Null when no log exists for that date.
            return File.Exists(filePath) ? filePath : null;
        }

        public static void PrintStats()
        {
            int fileCount = 0;
            long totalSize = 0;

            try
            {
                if (Directory.Exists(_currentLogDirectory))
                {
                    foreach (var f in Directory.GetFiles(_currentLogDirectory, "DataAcquisition_*.log"))
                    {
                        fileCount++;
                        // Sums the sizes of all matching files; the later totalSize / 1024 is
                        // integer division, so 1500 bytes reports 1KB and anything under 1024
                        // bytes reports 0KB.
                        totalSize += new FileInfo(f).Length;
                    }
                }
            }
            catch { }

            // Sent through Log at Info under "DebugHelper", so it appears only when Info reaches
            // the file.
            Log(DebugLevel.Info, "DebugHelper",
                $"📊 File={(_fileLogEnabled ? "ON" : "OFF")} | " +
                $"Fichiers={fileCount} | Taille={totalSize / 1024}KB | " +
                $"Jour={_currentLogDate:yyyy-MM-dd} | Session={_sessionActive}");
        }

        #endregion

        #region 🔧 HELPERS

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string GetLevelIcon(DebugLevel level)
        {
            // Any value other than the six named levels gets the generic note icon.
            switch (level)
            {
                case DebugLevel.Trace: return "🔍";
                case DebugLevel.Debug: return "🐛";
                case DebugLevel.Info: return "ℹ\uFE0F";
                case DebugLevel.Warning: return "⚠\uFE0F";
                case DebugLevel.Error: return "❌";
                case DebugLevel.Critical: return "🔥";
                default: return "📝";
            }
        }

        #endregion
    }
}
