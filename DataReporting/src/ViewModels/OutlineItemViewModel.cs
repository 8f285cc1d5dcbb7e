/*
 * Represents one section header in the document outline. It reads the title and level live from
 * the header's view-model, and passes that view-model to a supplied callback when navigated to.
 */
using System;
using DataAcquisition.ViewModels;
using DataReporting.Models;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.ViewModels
{
    /// <summary>Lightweight view-model for a single entry in the document outline.</summary>
    public class OutlineItemViewModel : BaseViewModel
    {
        private readonly Action<BlockViewModel> _navigateAction;
        public SectionHeaderBlockViewModel BlockViewModel { get; }
        /// <summary>
        /// A null title shows as "(untitled)".
        /// </summary>
        public string Title => BlockViewModel.Title ?? "(untitled)";
        /// <summary>
        /// Level drives the indent: the left margin is 12 plus 14 for each level below 1, so levels
        /// 1, 2 and 3 give 12, 26 and 40 pixels.
        /// </summary>
        public int Level => BlockViewModel.Level;

        /// <summary>Left margin in pixels based on heading level.</summary>
        public System.Windows.Thickness IndentThickness
            => new System.Windows.Thickness(12 + (Level - 1) * 14, 5, 8, 5);

        public OutlineItemViewModel(SectionHeaderBlockViewModel blockVm, Action<BlockViewModel> navigateAction)
        {
            BlockViewModel = blockVm;
            _navigateAction = navigateAction;
            NavigateCommand = new RelayCommand(Execute);
        }

        public RelayCommand NavigateCommand { get; }
        /// <summary>
        /// A null callback makes navigation do nothing.
        /// </summary>
        private void Execute() => _navigateAction?.Invoke(BlockViewModel);
    }
}
