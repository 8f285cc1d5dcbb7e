/*
 * Models one node of the report tree, such as a project or a report, nested through Children. The
 * Visibility, text and color properties are computed on each read from NodeType, Status and
 * ProjectInfo, so they match those values as they stand when read. IsExpanded and IsSelected are
 * the only properties set through the base class's SetProperty.
 */
using System.Collections.ObjectModel;
using System.Windows;
using DataAcquisition.ViewModels;
using DataReporting.Models;

namespace DataReporting.ViewModels
{
    public class ReportTreeNode : BaseViewModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public ReportTreeNodeType NodeType { get; set; }
        public ReportStatus? Status { get; set; }
        public ReportDocument Document { get; set; }
        public ProjectInfo ProjectInfo { get; set; }

        /// <summary>
        /// Visible only for a project node whose ProjectInfo is set and whose Source is
        /// DataReporting; the null check comes before Source is read, so a null ProjectInfo
        /// collapses the button instead of throwing.
        /// </summary>
        public Visibility DeleteProjectVisibility =>
            NodeType == ReportTreeNodeType.Project && ProjectInfo != null &&
            ProjectInfo.Source == ProjectSource.DataReporting
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Open is shown only for report nodes and the expander only for project nodes.
        /// </summary>
        public Visibility OpenVisibility =>
            NodeType == ReportTreeNodeType.Report ? Visibility.Visible : Visibility.Collapsed;

        public Visibility ExpanderVisibility =>
            NodeType == ReportTreeNodeType.Project ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Getter-only and created once, so callers fill or clear this collection rather than
        /// replace it.
        /// </summary>
        public ObservableCollection<ReportTreeNode> Children { get; }
            = new ObservableCollection<ReportTreeNode>();

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string StatusText
        {
            get
            {
                // A node without a status, such as a project node left unset, gets empty text;
                // InReview gets a space in its label, and any unlisted value also falls back to
                // empty.
                if (!Status.HasValue) return string.Empty;
                switch (Status.Value)
                {
                    case ReportStatus.Draft: return "Draft";
                    case ReportStatus.InReview: return "In Review";
                    case ReportStatus.Final: return "Final";
                    case ReportStatus.Archived: return "Archived";
                    case ReportStatus.Corrected: return "Corrected";
                    default: return string.Empty;
                }
            }
        }

        public string StatusColor
        {
            get
            {
                // No status, Archived and any unlisted value all return the same grey, so those
                // cases look alike by color alone.
                if (!Status.HasValue) return "#757575";
                switch (Status.Value)
                {
                    case ReportStatus.Draft: return "#FF9800";
                    case ReportStatus.InReview: return "#2196F3";
                    case ReportStatus.Final: return "#4CAF50";
                    case ReportStatus.Archived: return "#757575";
                    case ReportStatus.Corrected: return "#E91E63";
                    default: return "#757575";
                }
            }
        }
    }
}
