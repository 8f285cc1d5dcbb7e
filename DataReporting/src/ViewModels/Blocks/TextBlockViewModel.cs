using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a rich text block in the report.
    /// Manages the RTF/plain text content of the block.
    /// </summary>
    public class TextBlockViewModel : BlockViewModel
    {
        private bool _isEditing;

        private TextBlock TextModel => (TextBlock)Model;

        public TextBlockViewModel(TextBlock model)
        {
            Model = model;
        }

        public override string DisplayTitle => PlainText;

        /// <summary>
        /// RTF content of the text block.
        /// Setter updates the underlying model.
        /// </summary>
        public string RtfContent
        {
            get => TextModel.RtfContent;
            set
            {
                // The equality guard skips the model write and the change notification when the
                // value is unchanged.
                if (TextModel.RtfContent == value) return;
                TextModel.RtfContent = value;
                OnPropertyChanged(nameof(RtfContent));
                RaiseContentModified();
            }
        }

        /// <summary>
        /// Plain text preview of the block content.
        /// </summary>
        public string PlainText
        {
            // PlainText is stored on its own and is not derived from RtfContent here, so callers
            // must set both.
            get => TextModel.PlainText;
            set
            {
                if (TextModel.PlainText == value) return;
                TextModel.PlainText = value;
                OnPropertyChanged(nameof(PlainText));
                RaiseContentModified();
            }
        }

        /// <summary>
        /// Indicates whether this text block is currently being edited.
        /// </summary>
        public bool IsEditing
        {
            // View state only; it is not held on the model and is not saved.
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }
    }
}
