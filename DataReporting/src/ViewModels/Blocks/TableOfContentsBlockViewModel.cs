/*
 * Binds a table of contents block to the view; only the title is editable, and a change to it
 * notifies the view and marks the content as modified.
 */
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a table of contents block.
    /// </summary>
    public class TableOfContentsBlockViewModel : BlockViewModel
    {
        public TableOfContentsBlockViewModel(TableOfContentsBlock model)
        {
            Model = model;
        }

        /// <summary>
        /// Gives public typed access to the stored model; the cast holds as long as Model keeps the
        /// block given to the constructor.
        /// </summary>
        public TableOfContentsBlock TocModel => (TableOfContentsBlock)Model;

        public override string DisplayTitle => Title;

        public string Title
        {
            get => TocModel.Title;
            set
            {
                if (TocModel.Title == value) return;
                TocModel.Title = value;
                OnPropertyChanged(nameof(Title));
                RaiseContentModified();
            }
        }
    }
}
