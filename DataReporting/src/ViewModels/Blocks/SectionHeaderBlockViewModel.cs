/*
 * Binds a section header block to the view and derives its display style from the heading level.
 * Setting Level re-announces every value computed from it: the zero-based index, the indent prefix
 * and the font size.
 */
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    public class SectionHeaderBlockViewModel : BlockViewModel
    {
        private SectionHeaderBlock SectionModel => (SectionHeaderBlock)Model;

        public SectionHeaderBlockViewModel(SectionHeaderBlock model) => Model = model;

        public override string DisplayTitle => Title;

        public string Title
        {
            get => SectionModel.Title;
            set { if (SectionModel.Title == value) return; SectionModel.Title = value; OnPropertyChanged(nameof(Title)); }
        }

        public int Level
        {
            get => SectionModel.Level;
            set
            {
                if (SectionModel.Level == value) return;
                SectionModel.Level = value;
                OnPropertyChanged(nameof(Level));
                OnPropertyChanged(nameof(LevelIndex));
                OnPropertyChanged(nameof(LevelPrefix));
                OnPropertyChanged(nameof(HeaderFontSize));
            }
        }

        public int LevelIndex
        {
            // Zero-based view of Level: level 1 maps to index 0, and setting index 2 stores level
            // 3.
            get => SectionModel.Level - 1;
            set => Level = value + 1;
        }

        public string LevelPrefix
        {
            get
            {
                // Level 2 indents by two spaces and level 3 by four; any other level, including
                // the level 0 of a block whose level was never set, gets no indent.
                switch (SectionModel.Level)
                {
                    case 1:  return "";
                    case 2:  return "  ";
                    case 3:  return "    ";
                    default: return "";
                }
            }
        }

        public int HeaderFontSize
        {
            get
            {
                // Sizes fall with depth, as 22, 18 and 15; levels outside 1 to 3 use the smallest
                // size.
                switch (SectionModel.Level)
                {
                    case 1:  return 22;
                    case 2:  return 18;
                    case 3:  return 15;
                    default: return 15;
                }
            }
        }
    }
}
