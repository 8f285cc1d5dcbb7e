/*
 * Runs the reporting window: it builds a project/report tree from local storage and the
 * acquisition projects of a send-to-report service, opens one report at a time in an editor, and
 * keeps commands enabled or disabled from the active editor and the license. The constructor wires
 * the send-to-report service both ways. It receives chart images and project changes through
 * events, and serves document, template, section and report-creation requests through callbacks
 * that point back into this class. Most actions write to storage and then call LoadReports, which
 * discards the tree and builds it again. Dialogs come from delegates set by the view; when a
 * delegate is left null, its action does nothing. Two dispatcher timers re-raise license state so
 * licensed commands are disabled once the license expires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DataAcquisition.ViewModels;
using DataAcquisition.Services.Licensing;
using DataAcquisition.Services.Themes;
using DataReporting.Models;
using DataReporting.Services;

namespace DataReporting.ViewModels
{
    /// <summary>
    /// Only one report is edited at a time: the ActiveEditor setter is the single point that
    /// enables or disables the editor-dependent commands and repoints the section callback, so
    /// every open and close goes through it.
    /// </summary>
    public class DataReportingViewModel : BaseViewModel
    {
        private readonly IReportStorageService _storageService;
        private readonly ITemplateService _templateService;
        private readonly ILicenseService _licenseService;
        private readonly IExportService _exportService;
        private readonly IDocxExportService _docxExportService;
        /// <summary>
        /// Held as the concrete class because the constructor assigns its callbacks and subscribes
        /// to its events; it may be null, and every use is guarded.
        /// </summary>
        private readonly SendToReportService _sendToReportService;
        private readonly IDataReportingSettingsService _settingsService;
        /// <summary>
        /// Never null after construction, because the constructor falls back to a new
        /// ProjectStorageService, so later code calls it without checks.
        /// </summary>
        private readonly IProjectStorageService _projectStorageService;
        /// <summary>
        /// Ticks hourly for the object's lifetime; it either applies an expiry or re-arms the
        /// expiry timer.
        /// </summary>
        private DispatcherTimer _licenseRefreshTimer;
        /// <summary>
        /// Replaced on each ScheduleExpiryLock call and stopped first, so at most one expiry timer
        /// created here is pending.
        /// </summary>
        private DispatcherTimer _licenseExpiryTimer;

        private ReportEditorViewModel _activeEditor;
        private string _statusMessage;
        private string _selectedTheme;
        /// <summary>
        /// Default used when settings hold no language; it also drives blank-report and template
        /// creation in CreateNewReport.
        /// </summary>
        private string _currentLanguage = "EN";

        public DataReportingViewModel(
            IReportStorageService storageService,
            ITemplateService templateService,
            ILicenseService licenseService = null,
            IExportService exportService = null,
            SendToReportService sendToReportService = null,
            IDocxExportService docxExportService = null,
            IDataReportingSettingsService settingsService = null,
            IProjectStorageService projectStorageService = null)
        {
            // Storage and templates are the only required services; export, license, settings and
            // send-to-report may be null, and each use checks for that.
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
            _templateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
            _licenseService = licenseService;
            _exportService = exportService;
            _docxExportService = docxExportService;
            _sendToReportService = sendToReportService;
            _settingsService = settingsService;
            _projectStorageService = projectStorageService ?? new ProjectStorageService();

            // The callbacks let the acquisition side list documents and templates and create
            // reports in this view model; GetSectionsCallback is set separately by ActiveEditor.
            if (_sendToReportService != null)
            {
                _sendToReportService.ContentReceived += OnExternalContent;
                _sendToReportService.GetDocumentsCallback = BuildDocumentList;
                _sendToReportService.CreateReportCallback = CreateNewReport;
                _sendToReportService.GetTemplatesCallback = BuildTemplateList;
                _sendToReportService.ProjectsChanged += OnDAProjectsChanged;
            }

            // A missing settings service or a null Load result yields defaults, so Theme falls
            // back to "Light" and Language to "EN".
            var settings = _settingsService?.Load() ?? new DataReportingSettings();
            _selectedTheme = settings.Theme ?? "Light";
            _currentLanguage = settings.Language ?? _currentLanguage;

            AvailableThemes = new List<string> { "Light", "Dark", "Blue" };

            ReportTree = new ObservableCollection<ReportTreeNode>();

            // These commands are gated on IsLicensed; RefreshLicenseState raises CanExecuteChanged
            // for exactly the gated ones when the license state changes.
            NewReportCommand = new RelayCommand(ExecuteNewReport, () => IsLicensed);
            NewProjectCommand = new RelayCommand(ExecuteNewProject, () => IsLicensed);
            // Rename, edit and delete are not license-gated; their handlers ignore nodes without
            // ProjectInfo, which includes report nodes and the Standalone node.
            RenameProjectCommand = new RelayCommand<ReportTreeNode>(ExecuteRenameProject);
            EditProjectCommand = new RelayCommand<ReportTreeNode>(ExecuteEditProject);
            DeleteProjectCommand = new RelayCommand<ReportTreeNode>(ExecuteDeleteProject);
            OpenReportCommand = new RelayCommand<ReportTreeNode>(node =>
            {
                if (node?.Document != null)
                {
                    // The tree's copy may be older than the stored report, so the stored one is opened.
                    OpenDocument(_storageService.Load(node.Document.Id) ?? node.Document);
                }
            });
            // CanSave and the close predicate both test only for an open editor.
            SaveCommand = new RelayCommand(ExecuteSave, CanSave);
            CloseReportCommand = new RelayCommand(ExecuteCloseReport, () => ActiveEditor != null);
            ToggleLanguageCommand = new RelayCommand(ExecuteToggleLanguage);
            ExportPdfCommand = new RelayCommand(ExecuteExportPdf, () => HasActiveDocument && IsLicensed);
            ExportDocxCommand = new RelayCommand(ExecuteExportDocx, () => HasActiveDocument && IsLicensed);
            PrintPreviewCommand = new RelayCommand(ExecutePrintPreview, () => HasActiveDocument && IsLicensed);
            EmailExportCommand = new RelayCommand(ExecuteEmailExport, () => HasActiveDocument && IsLicensed);
            DeleteReportCommand = new RelayCommand<ReportTreeNode>(ExecuteDeleteReport);
            SettingsCommand = new RelayCommand(ExecuteShowSettings);
            SaveAsTemplateCommand = new RelayCommand(ExecuteSaveAsTemplate, () => HasActiveDocument && IsLicensed);

            // The tree is filled before the timers start, so the first license re-evaluation
            // already has data to show.
            LoadReports();

            // DispatcherTimer ticks on the dispatcher thread, so the handlers can raise property
            // changes without marshalling.
            _licenseRefreshTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromHours(1)
            };
            // When the license is not yet expired, the hourly tick re-arms the expiry timer from
            // the current license, so a renewed expiration date is picked up within an hour.
            _licenseRefreshTimer.Tick += (_, __) =>
            {
                if (_licenseService != null && _licenseService.IsExpired)
                {
                    RefreshLicenseState();
                }
                else
                {
                    ScheduleExpiryLock();
                }
            };
            _licenseRefreshTimer.Start();
            // Arms the precise expiry timer now rather than waiting an hour; the check below
            // covers a license that is already expired at startup, for which ScheduleExpiryLock
            // returns without arming.
            ScheduleExpiryLock();
            if (_licenseService != null && _licenseService.IsExpired)
            {
                RefreshLicenseState();
            }
        }

        public List<string> AvailableThemes { get; }

        /// <summary>
        /// A changed theme is applied at once and saved together with the current language, so both
        /// settings are written as a pair; the other saved settings are kept.
        /// </summary>
        public string SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                // The theme is applied and saved only when SetProperty reports a change, so
                // setting the same value again writes nothing.
                if (SetProperty(ref _selectedTheme, value))
                {
                    ThemeManager.Instance.ApplyTheme(value ?? "Light");
                    // The settings are reloaded before writing so that fields other than Theme and
                    // Language keep their stored values; with no settings service, nothing is
                    // saved but the theme is still applied.
                    var settings = _settingsService?.Load() ?? new DataReportingSettings();
                    settings.Theme = value ?? "Light";
                    settings.Language = _currentLanguage;
                    _settingsService?.Save(settings);
                }
            }
        }

        public ObservableCollection<ReportTreeNode> ReportTree { get; }

        public ReportEditorViewModel ActiveEditor
        {
            get => _activeEditor;
            private set
            {
                // The dependent notifications are raised only on a real change; HasActiveDocument
                // reads the field, so it is current by the time it is announced.
                if (SetProperty(ref _activeEditor, value))
                {
                    OnPropertyChanged(nameof(HasActiveDocument));
                    SaveCommand.RaiseCanExecuteChanged();
                    CloseReportCommand.RaiseCanExecuteChanged();
                    ExportPdfCommand.RaiseCanExecuteChanged();
                    ExportDocxCommand.RaiseCanExecuteChanged();
                    PrintPreviewCommand.RaiseCanExecuteChanged();
                    EmailExportCommand.RaiseCanExecuteChanged();
                    SaveAsTemplateCommand.RaiseCanExecuteChanged();

                    // The editor is captured in a local so the callback keeps returning that
                    // editor's sections; a null editor clears the callback, so the other module
                    // gets no section list while no report is open.
                    if (_sendToReportService != null)
                    {
                        var editor = value;
                        _sendToReportService.GetSectionsCallback = editor != null
                            ? () => editor.GetSectionList()
                            : null;
                    }
                }
            }
        }

        public bool HasActiveDocument => _activeEditor != null;

        /// <summary>
        /// IsLicensed is computed on each read from the license service and is false without one;
        /// nothing is cached, so re-raising notifications is enough to update bindings.
        /// </summary>
        public bool IsLicensed =>
            _licenseService?.IsFeatureEnabled("DataReporting") ?? false;

        public bool IsNotLicensed => !IsLicensed;

        /// <summary>
        /// Only notifies; it changes no state. The command list matches the IsLicensed-gated
        /// commands set up in the constructor.
        /// </summary>
        public void RefreshLicenseState()
        {
            OnPropertyChanged(nameof(IsLicensed));
            OnPropertyChanged(nameof(IsNotLicensed));
            NewReportCommand.RaiseCanExecuteChanged();
            NewProjectCommand.RaiseCanExecuteChanged();
            ExportPdfCommand.RaiseCanExecuteChanged();
            ExportDocxCommand.RaiseCanExecuteChanged();
            PrintPreviewCommand.RaiseCanExecuteChanged();
            EmailExportCommand.RaiseCanExecuteChanged();
            SaveAsTemplateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns without arming when there is no service, no license or expiration date, or the
        /// date has already passed; the hourly tick covers those cases.
        /// </summary>
        private void ScheduleExpiryLock()
        {
            if (_licenseService == null) return;

            var expiry = _licenseService.CurrentLicense?.ExpirationDate ?? DateTime.MinValue;
            if (expiry == DateTime.MinValue) return;

            // The time is measured against local time (DateTime.Now), so ExpirationDate is
            // compared as local time.
            var timeUntilExpiry = expiry - DateTime.Now;
            if (timeUntilExpiry <= TimeSpan.Zero) return;

            // The cap keeps Interval below the DispatcherTimer limit of Int32.MaxValue
            // milliseconds (about 24.8 days). Example: an expiry 50 days away fires after 20 days,
            // re-arms for 20 of the remaining 30, then for the last 10.
            if (timeUntilExpiry > TimeSpan.FromDays(20))
                timeUntilExpiry = TimeSpan.FromDays(20);

            _licenseExpiryTimer?.Stop();
            _licenseExpiryTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = timeUntilExpiry
            };
            // Stopping first makes the timer one-shot; on a capped early tick the license is not
            // yet expired, so the method re-arms for the remaining time.
            _licenseExpiryTimer.Tick += (_, __) =>
            {
                _licenseExpiryTimer.Stop();
                if (_licenseService.IsExpired)
                {
                    RefreshLicenseState();
                }
                else
                {
                    ScheduleExpiryLock();
                }
            };
            _licenseExpiryTimer.Start();
        }

        public string CurrentLanguage
        {
            get => _currentLanguage;
            // Changing the language writes no settings; it is saved only when SelectedTheme
            // changes, and it applies to reports created afterwards.
            set => SetProperty(ref _currentLanguage, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public RelayCommand NewReportCommand { get; }
        public RelayCommand NewProjectCommand { get; }
        public RelayCommand<ReportTreeNode> RenameProjectCommand { get; }
        public RelayCommand<ReportTreeNode> EditProjectCommand { get; }
        public RelayCommand<ReportTreeNode> DeleteProjectCommand { get; }
        public RelayCommand<ReportTreeNode> OpenReportCommand { get; }
        public RelayCommand<ReportTreeNode> DeleteReportCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand CloseReportCommand { get; }
        public RelayCommand ToggleLanguageCommand { get; }
        public RelayCommand ExportPdfCommand { get; }
        public RelayCommand ExportDocxCommand { get; }
        public RelayCommand PrintPreviewCommand { get; }
        public RelayCommand EmailExportCommand { get; }
        public RelayCommand SettingsCommand { get; }
        public RelayCommand SaveAsTemplateCommand { get; }

        internal ITemplateService TemplateService => _templateService;

        /// <summary>
        /// Acquisition projects come first, mapped to ProjectInfo with source DataAcquisition,
        /// followed by every locally stored project.
        /// </summary>
        public List<DataReporting.Models.ProjectInfo> GetProjects()
        {
            var list = new List<DataReporting.Models.ProjectInfo>();
            if (_sendToReportService != null)
            {
                foreach (var p in _sendToReportService.GetProjects())
                {
                    list.Add(new DataReporting.Models.ProjectInfo { Id = p.Id, Name = p.Name, Source = DataReporting.Models.ProjectSource.DataAcquisition });
                }
            }
            list.AddRange(_projectStorageService.GetAll());
            return list;
        }

        /// <summary>
        /// A null delegate or a null or unconfirmed result cancels ExecuteNewReport.
        /// </summary>
        public Func<NewReportParams> ShowNewReportDialog { get; set; }

        public Func<string, string> ShowNewProjectDialog { get; set; }

        public Func<string, string> ShowRenameProjectDialog { get; set; }

        public Func<DataReporting.Models.ProjectInfo, DataReporting.Models.ProjectInfo> ShowProjectSettingsDialog { get; set; }

        public Action ShowSettingsDialog { get; set; }

        public Action<ReportDocument> ShowPrintPreviewDialog { get; set; }

        /// <summary>
        /// The tuple is read as name, description and category; a null result cancels saving the
        /// template.
        /// </summary>
        public Func<string, Tuple<string, string, string>> ShowSaveAsTemplateDialog { get; set; }

        /// <summary>
        /// Called when the window closes: the shared send-to-report service outlives this view model.
        /// </summary>
        public override void Cleanup()
        {
            // Only the two events are detached; the callbacks stay assigned on the service.
            if (_sendToReportService != null)
            {
                _sendToReportService.ContentReceived -= OnExternalContent;
                _sendToReportService.ProjectsChanged -= OnDAProjectsChanged;
            }
        }

        private void OnExternalContent(object sender, SendToReportEventArgs e)
        {
            // Invoke blocks the sending thread until the block is placed; with no current
            // Application, the content is dropped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // The caption is the description, or the title when the description is empty; the
                // title is kept as the channel name, and the image spans the full width.
                var imageBlock = new ImageBlock
                {
                    Caption = string.IsNullOrEmpty(e.Description) ? e.Title : e.Description,
                    ChannelName = e.Title,
                    ImageData = e.PngImageBytes,
                    SourceModule = e.Description,
                    WidthPercent = 100.0
                };

                // This branch handles content with no target document and content aimed at the
                // open report; everything else is written to the stored report.
                if (string.IsNullOrEmpty(e.TargetDocumentId) ||
                    (_activeEditor != null && _activeEditor.Document.Id == e.TargetDocumentId))
                {
                    // Untargeted content with no open report is discarded, and no status is set.
                    if (_activeEditor == null)
                    {
                        return;
                    }
                    // Without a section Id the editor decides where the block goes; with one, it
                    // is placed after that section.
                    if (string.IsNullOrEmpty(e.TargetSectionId))
                    {
                        _activeEditor.AddExternalBlock(imageBlock);
                    }
                    else
                    {
                        _activeEditor.AddExternalBlockAfterSection(imageBlock, e.TargetSectionId);
                    }
                }
                else
                {
                    // An unknown document Id drops the content without a status message. The tree
                    // is not reloaded here, so its copy of this report stays old until the next
                    // LoadReports, which is why reports are opened from storage.
                    var doc = _storageService.Load(e.TargetDocumentId);
                    if (doc == null) return;
                    if (!string.IsNullOrEmpty(e.TargetSectionId))
                    {
                        // The target Id is matched against every block, not only section headers;
                        // the image goes directly after the first match.
                        int insertIdx = -1;
                        for (int i = 0; i < doc.Blocks.Count; i++)
                        {
                            if (doc.Blocks[i].Id == e.TargetSectionId)
                            {
                                insertIdx = i + 1;
                                break;
                            }
                        }
                        // An Id not found falls back to appending, like the untargeted case;
                        // appending needs no renumbering because the new Order equals the old
                        // count.
                        if (insertIdx < 0)
                        {
                            imageBlock.Order = doc.Blocks.Count;
                            doc.Blocks.Add(imageBlock);
                        }
                        else
                        {
                            // Example: blocks A(0), B(1), C(2) with target B give insertIdx 2,
                            // then A, B, image, C, renumbered 0 to 3 so Orders stay contiguous.
                            imageBlock.Order = insertIdx;
                            doc.Blocks.Insert(insertIdx, imageBlock);
                            for (int i = 0; i < doc.Blocks.Count; i++)
                                doc.Blocks[i].Order = i;
                        }
                    }
                    else
                    {
                        imageBlock.Order = doc.Blocks.Count;
                        doc.Blocks.Add(imageBlock);
                    }
                    _storageService.Save(doc);
                }
                // Set in every path that places the block, including the stored-report path.
                StatusMessage = "Chart added to report.";
            });
        }

        private void OnDAProjectsChanged(object sender, EventArgs e)
        {
            // ProjectsChanged may be raised off the UI thread, and ReportTree is bound to the
            // view, so the rebuild is posted to the dispatcher; without an Application it runs
            // inline.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.InvokeAsync(() => LoadReports());
                return;
            }
            LoadReports();
        }

        /// <summary>
        /// Serves the acquisition side's create request: it returns the new document Id, or null
        /// when the title is blank, and reloads the tree.
        /// </summary>
        private string CreateNewReport(string title, string projectId, string templateId)
        {
            if (string.IsNullOrWhiteSpace(title)) return null;

            var metadata = new ReportMetadata();
            ReportDocument doc;
            // Any failure building from the template, for example an unknown Id, falls back to a
            // blank report, so a report is always produced for a non-blank title.
            try
            {
                doc = string.IsNullOrEmpty(templateId)
                    ? _templateService.CreateBlank(metadata, _currentLanguage)
                    : _templateService.CreateFromTemplate(templateId, metadata, _currentLanguage);
            }
            catch
            {
                doc = _templateService.CreateBlank(metadata, _currentLanguage);
            }
            doc.Title = title.Trim();

            // Acquisition projects are searched before local ones; an Id matching neither leaves
            // the report without a project, so it appears under Standalone.
            if (!string.IsNullOrEmpty(projectId))
            {
                var allProjects = _sendToReportService?.GetProjects();
                var proj = allProjects?
                    .FirstOrDefault(p => p.Id == projectId);
                if (proj != null)
                {
                    doc.ProjectId = proj.Id;
                    doc.ProjectName = proj.Name;
                }
                else
                {
                    var localProj = _projectStorageService.GetAll().FirstOrDefault(p => p.Id == projectId);
                    if (localProj != null)
                    {
                        doc.ProjectId = localProj.Id;
                        doc.ProjectName = localProj.Name;
                    }
                }
            }

            // The report is saved before the tree is rebuilt so that LoadReports picks it up; the
            // report is not opened in the editor.
            _storageService.Save(doc);
            LoadReports();
            return doc.Id;
        }

        /// <summary>
        /// The first entry is a Blank choice with an empty Id; CreateNewReport treats an empty
        /// template Id as blank, so choosing it skips the template service.
        /// </summary>
        private IList<DataAcquisition.Services.ReportTemplateInfo> BuildTemplateList()
        {
            var list = new List<DataAcquisition.Services.ReportTemplateInfo>();
            list.Add(new DataAcquisition.Services.ReportTemplateInfo
            {
                Id = string.Empty,
                Name = "Blank",
                Category = string.Empty
            });
            foreach (var t in _templateService.GetAll())
            {
                list.Add(new DataAcquisition.Services.ReportTemplateInfo
                {
                    Id = t.Id,
                    Name = t.Name,
                    Category = t.Category
                });
            }
            return list;
        }

        /// <summary>
        /// The list is read from the tree, not storage, so it reflects the last LoadReports; the
        /// open report is flagged through IsActive.
        /// </summary>
        private IList<DataAcquisition.Services.ReportDocumentInfo> BuildDocumentList()
        {
            var allDocs = new List<DataAcquisition.Services.ReportDocumentInfo>();
            var activeId = _activeEditor?.Document?.Id;

            foreach (var node in ReportTree)
            {
                CollectDocumentInfos(node, activeId, allDocs);
            }

            return allDocs;
        }

        /// <summary>
        /// Depth-first: a node's document is added before its children's, so documents follow tree
        /// order, with Standalone first.
        /// </summary>
        private static void CollectDocumentInfos(
            ReportTreeNode node, string activeId, List<DataAcquisition.Services.ReportDocumentInfo> result)
        {
            if (node.Document != null)
            {
                var sections = new List<DataAcquisition.Services.ReportSectionInfo>();
                foreach (var block in node.Document.Blocks)
                {
                    // Only section headers are listed, in block order, with their level, so the
                    // receiver can target a section by its block Id.
                    if (block is DataReporting.Models.SectionHeaderBlock shb)
                    {
                        sections.Add(new DataAcquisition.Services.ReportSectionInfo
                        {
                            Id = shb.Id,
                            Title = shb.Title,
                            Level = shb.Level
                        });
                    }
                }

                // An empty document title falls back to the node's display name, which
                // CreateReportNode already set to the Id in that case.
                result.Add(new DataAcquisition.Services.ReportDocumentInfo
                {
                    Id = node.Document.Id,
                    Title = string.IsNullOrEmpty(node.Document.Title) ? node.DisplayName : node.Document.Title,
                    ProjectId = node.Document.ProjectId,
                    ProjectName = node.Document.ProjectName,
                    IsActive = (node.Document.Id == activeId),
                    Sections = sections
                });
            }

            foreach (var child in node.Children)
            {
                CollectDocumentInfos(child, activeId, result);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from storage and the service; nodes are new objects each time,
        /// so expansion state is lost except on Standalone, which is always expanded.
        /// </summary>
        private void LoadReports()
        {
            ReportTree.Clear();

            List<DataReporting.Models.ProjectInfo> localProjects;
            List<ReportDocument> allDocs;
            // A failure in either read leaves both lists empty, so the tree shows only acquisition
            // projects, with no reports.
            try
            {
                localProjects = _projectStorageService.GetAll();
                allDocs = _storageService.LoadAll();
            }
            catch
            {
                localProjects = new List<DataReporting.Models.ProjectInfo>();
                allDocs = new List<ReportDocument>();
            }

            // Project nodes are keyed by Id so each report can be attached to its project in one
            // lookup.
            var projectNodes = new Dictionary<string, ReportTreeNode>();

            // Acquisition projects are registered first, so for an Id present in both sources the
            // acquisition node is kept and the local one skipped.
            if (_sendToReportService != null)
            {
                foreach (var daProj in _sendToReportService.GetProjects())
                {
                    if (!projectNodes.ContainsKey(daProj.Id))
                    {
                        var projInfo = new DataReporting.Models.ProjectInfo
                        {
                            Id = daProj.Id,
                            Name = daProj.Name,
                            Source = DataReporting.Models.ProjectSource.DataAcquisition
                        };
                        projectNodes[daProj.Id] = new ReportTreeNode
                        {
                            Id = daProj.Id,
                            DisplayName = daProj.Name,
                            NodeType = ReportTreeNodeType.Project,
                            ProjectInfo = projInfo
                        };
                    }
                }
            }

            // A local project becomes a node only if no node with its Id exists yet.
            foreach (var localProj in localProjects)
            {
                if (!projectNodes.ContainsKey(localProj.Id))
                {
                    projectNodes[localProj.Id] = new ReportTreeNode
                    {
                        Id = localProj.Id,
                        DisplayName = localProj.Name,
                        NodeType = ReportTreeNodeType.Project,
                        ProjectInfo = localProj
                    };
                }
            }

            var orphaned = new List<ReportDocument>();

            // Reports with no project Id, or one naming a project that no longer exists, go to the
            // Standalone group.
            foreach (var doc in allDocs)
            {
                if (!string.IsNullOrEmpty(doc.ProjectId) &&
                    projectNodes.ContainsKey(doc.ProjectId))
                {
                    var projectNode = projectNodes[doc.ProjectId];
                    var reportNode = CreateReportNode(doc);
                    projectNode.Children.Add(reportNode);
                }
                else
                {
                    orphaned.Add(doc);
                }
            }

            // The Standalone node is added before any project, so it is at the top; it has no
            // ProjectInfo, so the project commands ignore it. It is created only when there are
            // orphaned reports.
            if (orphaned.Count > 0)
            {
                var standaloneNode = new ReportTreeNode
                {
                    Id = "__standalone__",
                    DisplayName = "Standalone",
                    NodeType = ReportTreeNodeType.Project
                };
                foreach (var doc in orphaned)
                {
                    standaloneNode.Children.Add(CreateReportNode(doc));
                }
                standaloneNode.IsExpanded = true;
                ReportTree.Add(standaloneNode);
            }

            // Top-level order follows the source lists: acquisition projects in service order,
            // then local ones. An acquisition node is taken out of projectNodes as it is added, so
            // an Id listed twice by the service, or shared with a local project, is added once.
            if (_sendToReportService != null)
            {
                foreach (var daProj in _sendToReportService.GetProjects())
                {
                    if (projectNodes.Remove(daProj.Id, out var daNode))
                    {
                        ReportTree.Add(daNode);
                    }
                }
            }
            foreach (var localProj in localProjects)
            {
                if (projectNodes.ContainsKey(localProj.Id))
                {
                    ReportTree.Add(projectNodes[localProj.Id]);
                }
            }
        }

        /// <summary>
        /// Reports with no title are shown by their Id; the node keeps the document object, which
        /// is the copy loaded at the last rebuild.
        /// </summary>
        private static ReportTreeNode CreateReportNode(ReportDocument doc)
        {
            return new ReportTreeNode
            {
                Id = doc.Id,
                DisplayName = string.IsNullOrEmpty(doc.Title) ? doc.Id : doc.Title,
                NodeType = ReportTreeNodeType.Report,
                Status = doc.Status,
                Document = doc
            };
        }

        /// <summary>
        /// Each open builds a fresh editor and replaces the previous one through the ActiveEditor
        /// setter without saving it.
        /// </summary>
        private void OpenDocument(ReportDocument doc)
        {
            ActiveEditor = new ReportEditorViewModel(doc, _storageService);
            StatusMessage = $"Opened: {doc.Title}";
        }

        /// <summary>
        /// The license is checked again here because Execute can be called directly, bypassing
        /// CanExecute.
        /// </summary>
        private void ExecuteNewReport()
        {
            if (!IsLicensed) return;

            NewReportParams result = null;

            if (ShowNewReportDialog != null)
            {
                result = ShowNewReportDialog();
            }

            if (result == null || !result.Confirmed)
            {
                return;
            }

            var metadata = result.Metadata ?? new ReportMetadata();
            // An empty language from the dialog falls back to CurrentLanguage.
            var language = string.IsNullOrEmpty(result.Language) ? CurrentLanguage : result.Language;

            ReportDocument doc;
            if (string.IsNullOrEmpty(result.TemplateId))
            {
                // Blank report, optionally with a Table of Contents block
                doc = _templateService.CreateBlank(metadata, language);
                if (result.IncludeToc)
                {
                    var hasToc = doc.Blocks.OfType<TableOfContentsBlock>().Any();
                    if (!hasToc)
                    {
                        // The table of contents goes right after the first cover page, or first
                        // when there is none; for example Cover(0), Section(1) becomes Cover, TOC,
                        // Section with Orders 0 to 2.
                        var insertIdx = 0;
                        for (int i = 0; i < doc.Blocks.Count; i++)
                        {
                            if (doc.Blocks[i] is CoverPageBlock) { insertIdx = i + 1; break; }
                        }
                        // The TOC is only added to blank reports whose template blocks have none,
                        // so it never appears twice.
                        doc.Blocks.Insert(insertIdx, new TableOfContentsBlock { Order = insertIdx, Title = "Table of Contents" });
                        for (int i = 0; i < doc.Blocks.Count; i++)
                            doc.Blocks[i].Order = i;
                    }
                }
            }
            else
            {
                doc = _templateService.CreateFromTemplate(result.TemplateId, metadata, language);
            }

            // Override the title with the user's choice
            if (!string.IsNullOrWhiteSpace(result.Title))
            {
                doc.Title = result.Title.Trim();
            }
            // The reference is always overwritten, even with an empty value, while the title is
            // kept when the dialog leaves it blank.
            doc.Reference = result.Reference;

            // Keep an existing author; otherwise use the Engineer metadata, then the current user name
            if (string.IsNullOrEmpty(doc.Author))
            {
                doc.Author = string.IsNullOrEmpty(metadata.Engineer)
                    ? Environment.UserName
                    : metadata.Engineer;
            }

            // The dialog's project Id is used as is, without checking that it exists; an unknown
            // Id lands the report in Standalone.
            if (!string.IsNullOrEmpty(result.ProjectId))
            {
                doc.ProjectId = result.ProjectId;
                doc.ProjectName = result.ProjectName;
            }

            // Saving before opening and reloading means the editor and the tree both refer to a
            // stored report.
            _storageService.Save(doc);
            OpenDocument(doc);
            LoadReports();
        }

        private bool CanSave()
        {
            return _activeEditor != null;
        }

        /// <summary>
        /// Saving is delegated to the editor's own command; the tree is not reloaded, so its titles
        /// may lag until the next rebuild.
        /// </summary>
        private void ExecuteSave()
        {
            if (_activeEditor != null)
            {
                _activeEditor.SaveCommand.Execute(null);
            }
        }

        /// <summary>
        /// Closing does not save; the editor is dropped, which also clears the section callback and
        /// disables the editor-dependent commands.
        /// </summary>
        private void ExecuteCloseReport()
        {
            if (_activeEditor == null)
            {
                return;
            }

            ActiveEditor = null;
            StatusMessage = string.Empty;
        }

        /// <summary>
        /// A null dialog, a cancelled dialog or a blank name creates nothing; the new project has
        /// no Id set here, so the storage service handles its identity.
        /// </summary>
        private void ExecuteNewProject()
        {
            if (!IsLicensed) return;

            var name = ShowNewProjectDialog?.Invoke(string.Empty);
            if (string.IsNullOrWhiteSpace(name)) return;

            var project = new DataReporting.Models.ProjectInfo
            {
                Name = name.Trim(),
                Source = DataReporting.Models.ProjectSource.DataReporting
            };
            _projectStorageService.Save(project);
            LoadReports();
            StatusMessage = $"Project \"{project.Name}\" created.";
        }

        /// <summary>
        /// Only nodes with ProjectInfo qualify, so report nodes and the Standalone node are
        /// ignored.
        /// </summary>
        private void ExecuteRenameProject(ReportTreeNode node)
        {
            if (node == null || node.ProjectInfo == null) return;

            var newName = ShowRenameProjectDialog?.Invoke(node.DisplayName);
            // The untrimmed input is compared with the current name, so " Alpha " against "Alpha"
            // still counts as a change and is saved trimmed.
            if (string.IsNullOrWhiteSpace(newName) || newName == node.DisplayName) return;

            node.ProjectInfo.Name = newName.Trim();
            _projectStorageService.Save(node.ProjectInfo);

            // The stored reports of the project are read fresh and renamed so their ProjectName
            // matches; ToList materialises them before the saves.
            foreach (var doc in _storageService.LoadAll().Where(d => d.ProjectId == node.ProjectInfo.Id).ToList())
            {
                doc.ProjectName = newName.Trim();
                _storageService.Save(doc);
            }
            LoadReports();
            StatusMessage = $"Project renamed to \"{newName.Trim()}\".";
        }

        /// <summary>
        /// The dialog returns an edited copy; a null result cancels, otherwise the name and logo
        /// fields are copied onto the node's ProjectInfo and saved.
        /// </summary>
        private void ExecuteEditProject(ReportTreeNode node)
        {
            if (node == null || node.ProjectInfo == null) return;

            var oldName = node.ProjectInfo.Name;
            var result = ShowProjectSettingsDialog?.Invoke(node.ProjectInfo);
            if (result == null) return;

            node.ProjectInfo.Name = result.Name;
            node.ProjectInfo.CompanyLogoPath = result.CompanyLogoPath;
            node.ProjectInfo.ClientLogoPath = result.ClientLogoPath;
            node.ProjectInfo.HideCompanyLogo = result.HideCompanyLogo;
            node.ProjectInfo.HideClientLogo = result.HideClientLogo;
            _projectStorageService.Save(node.ProjectInfo);

            // Reports are rewritten only when the name changed, since logo settings are not stored
            // on reports.
            if (oldName != result.Name)
            {
                foreach (var doc in _storageService.LoadAll().Where(d => d.ProjectId == node.ProjectInfo.Id).ToList())
                {
                    doc.ProjectName = result.Name;
                    _storageService.Save(doc);
                }
            }
            LoadReports();
            StatusMessage = $"Project \"{result.Name}\" settings saved.";
        }

        /// <summary>
        /// Only reports that are children in the current tree are detached; ToList copies the
        /// children so the loop is unaffected by later changes.
        /// </summary>
        private void ExecuteDeleteProject(ReportTreeNode node)
        {
            if (node == null || node.ProjectInfo == null) return;

            foreach (var reportNode in node.Children.ToList())
            {
                if (reportNode.Document != null)
                {
                    // The tree's copy may be older than the stored report, so the stored one is detached.
                    var doc = _storageService.Load(reportNode.Document.Id) ?? reportNode.Document;
                    doc.ProjectId = null;
                    doc.ProjectName = null;
                    // A failed save is ignored so the other reports are still detached and the
                    // project is still deleted.
                    try { _storageService.Save(doc); } catch { }
                }
            }

            // After deletion, the detached reports have no project Id, so the rebuild lists them
            // under Standalone.
            _projectStorageService.Delete(node.ProjectInfo.Id);
            LoadReports();
            StatusMessage = $"Project \"{node.DisplayName}\" removed — reports moved to Standalone.";
        }

        private void ExecuteDeleteReport(ReportTreeNode node)
        {
            if (node == null || node.Document == null) return;

            // The editor is closed first if it shows this report, so no editor keeps working on a
            // deleted document; it stays closed even if the delete then fails.
            if (_activeEditor != null && _activeEditor.Document.Id == node.Document.Id)
                ActiveEditor = null;

            // On failure the tree is not rebuilt and only the status reports the error.
            try { _storageService.Delete(node.Document.Id); }
            catch
            {
                StatusMessage = $"Could not delete report \"{node.DisplayName}\".";
                return;
            }
            LoadReports();
            StatusMessage = $"Report \"{node.DisplayName}\" deleted.";
        }

        /// <summary>
        /// Any value other than "EN" switches to "EN"; for example "FR" becomes "EN" and "DE" also
        /// becomes "EN".
        /// </summary>
        private void ExecuteToggleLanguage()
        {
            CurrentLanguage = CurrentLanguage == "EN" ? "FR" : "EN";
        }

        private void ExecuteShowSettings()
        {
            ShowSettingsDialog?.Invoke();
        }

        /// <summary>
        /// A null dialog delegate or a null result saves nothing; the open document itself is not
        /// changed.
        /// </summary>
        private void ExecuteSaveAsTemplate()
        {
            if (_activeEditor == null || !IsLicensed || ShowSaveAsTemplateDialog == null) return;

            var document = _activeEditor.Document;
            var defaultName = string.IsNullOrWhiteSpace(document.Title) ? "My Template" : document.Title;
            var result = ShowSaveAsTemplateDialog(defaultName);
            if (result == null) return;

            var (name, description, category) = result;
            // The Id is "custom-" followed by 32 hex digits ("N" format), so repeated saves of the
            // same report make separate templates; the language is always "EN".
            var template = new ReportTemplate
            {
                Id = "custom-" + Guid.NewGuid().ToString("N"),
                Name = name,
                Language = "EN",
                Description = description,
                Category = category,
                DefaultBlocks = DeepCopyDocumentBlocks(document.Blocks)
            };

            _templateService.SaveAsCustomTemplate(template);
            StatusMessage = $"Template \"{name}\" saved.";
        }

        /// <summary>
        /// A null block list yields an empty one; blocks CloneBlock cannot copy are left out rather
        /// than kept as nulls.
        /// </summary>
        private static List<ReportBlock> DeepCopyDocumentBlocks(List<ReportBlock> source)
        {
            if (source == null) return new List<ReportBlock>();

            var result = new List<ReportBlock>();
            foreach (var block in source)
            {
                var copy = CloneBlock(block);
                if (copy != null)
                    result.Add(copy);
            }
            return result;
        }

        /// <summary>
        /// Each known block type gets a new Guid Id and keeps its Order, so the template's blocks
        /// never share Ids with the source report; any other type returns null.
        /// </summary>
        private static ReportBlock CloneBlock(ReportBlock block)
        {
            if (block is SectionHeaderBlock shb)
                return new SectionHeaderBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = shb.Order,
                    Level = shb.Level,
                    Title = shb.Title
                };

            if (block is TextBlock tb)
                return new TextBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = tb.Order,
                    RtfContent = tb.RtfContent,
                    PlainText = tb.PlainText
                };

            if (block is ImageBlock ib)
                return new ImageBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = ib.Order,
                    Caption = ib.Caption,
                    ChannelName = ib.ChannelName,
                    ImageData = ib.ImageData,
                    SampleRate = ib.SampleRate,
                    AcquisitionTime = ib.AcquisitionTime,
                    Unit = ib.Unit,
                    WidthPercent = ib.WidthPercent,
                    SourceModule = ib.SourceModule
                };

            if (block is StatisticsTableBlock stat)
            {
                var copy = new StatisticsTableBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = stat.Order,
                    Title = stat.Title
                };
                // Headers and each row are copied into new lists, so later edits to the report's
                // table do not change the template; a null row becomes an empty row.
                if (stat.Headers != null)
                    copy.Headers = new List<string>(stat.Headers);
                if (stat.Rows != null)
                {
                    foreach (var row in stat.Rows)
                    {
                        copy.Rows.Add(row != null ? new List<string>(row) : new List<string>());
                    }
                }
                return copy;
            }

            if (block is PageBreakBlock pb)
                return new PageBreakBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = pb.Order
                };

            if (block is CoverPageBlock cov)
                return new CoverPageBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = cov.Order,
                    Title = cov.Title,
                    Subtitle = cov.Subtitle,
                    ProjectName = cov.ProjectName,
                    ClientName = cov.ClientName,
                    Engineer = cov.Engineer,
                    CompanyName = cov.CompanyName,
                    Reference = cov.Reference,
                    Revision = cov.Revision,
                    Date = cov.Date
                };

            // Checklist items are rebuilt as new objects with text, checked state and category.
            if (block is ChecklistBlock cl)
            {
                var copy = new ChecklistBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = cl.Order,
                    Title = cl.Title,
                    Description = cl.Description
                };
                if (cl.Items != null)
                {
                    foreach (var item in cl.Items)
                    {
                        copy.Items.Add(new ChecklistItem
                        {
                            Text = item.Text,
                            IsChecked = item.IsChecked,
                            Category = item.Category
                        });
                    }
                }
                return copy;
            }

            if (block is SignatureBlock sb)
            {
                var copy = new SignatureBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = sb.Order,
                    Title = sb.Title
                };
                if (sb.Entries != null)
                {
                    foreach (var e in sb.Entries)
                    {
                        copy.Entries.Add(new SignatureEntry
                        {
                            Name = e.Name,
                            Role = e.Role,
                            Company = e.Company,
                            Date = e.Date,
                            IsSigned = e.IsSigned,
                            SignatureNote = e.SignatureNote
                        });
                    }
                }
                return copy;
            }

            if (block is TableOfContentsBlock toc)
                return new TableOfContentsBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    Order = toc.Order,
                    Title = toc.Title
                };

            // Unknown block types are dropped from the template by DeepCopyDocumentBlocks.
            return null;
        }

        /// <summary>
        /// With no PDF export service injected, the command does nothing; the second argument is
        /// passed as null.
        /// </summary>
        private void ExecuteExportPdf()
        {
            if (_activeEditor == null || !IsLicensed) return;
            var document = _activeEditor.Document;
            _exportService?.ExportToPdf(document, null);
        }

        private void ExecuteExportDocx()
        {
            if (_activeEditor == null || !IsLicensed) return;
            var document = _activeEditor.Document;
            _docxExportService?.ExportToDocx(document, null);
        }

        /// <summary>
        /// The preview receives the editor's in-memory document, including unsaved changes.
        /// </summary>
        private void ExecutePrintPreview()
        {
            if (_activeEditor == null || !IsLicensed) return;
            ShowPrintPreviewDialog?.Invoke(_activeEditor.Document);
        }

        /// <summary>
        /// The PDF export runs first; the mail draft does not attach the file, so its body asks the
        /// user to attach it.
        /// </summary>
        private void ExecuteEmailExport()
        {
            if (_activeEditor == null) return;

            var document = _activeEditor.Document;
            _exportService?.ExportToPdf(document, null);

            try
            {
                // Both parts are percent-escaped so that characters such as '&' or spaces do not
                // break the query; a title "Q1 & Q2" gives the subject
                // "Report%3A%20Q1%20%26%20Q2".
                var subject = Uri.EscapeDataString("Report: " + (document.Title ?? string.Empty));
                var body = Uri.EscapeDataString(
                    string.Format(
                        "Please find attached the report:{0}{0}" +
                        "Title: {1}{0}" +
                        "Reference: {2}{0}" +
                        "Revision: {3}{0}" +
                        "Author: {4}{0}{0}" +
                        "(Please attach the exported PDF file.)",
                        Environment.NewLine,
                        document.Title,
                        document.Reference,
                        document.CurrentRevision,
                        document.Author));

                // UseShellExecute lets the shell hand the mailto URI to the default mail client;
                // the recipient is left empty.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($"mailto:?subject={subject}&body={body}") { UseShellExecute = true });
                StatusMessage = "Email draft opened. Please attach the PDF.";
            }
            catch
            {
                // Any failure to start the client is reported only through the status message.
                StatusMessage = "Could not open email client.";
            }
        }
    }
}
