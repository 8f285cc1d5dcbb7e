/*
 * Binds a cover page block to the view. Each settable property reads from and writes straight to
 * the wrapped model, and raises a change notice only when the value differs. The display title
 * follows the cover title, and the date is offered both as a value and as fixed-format text.
 */
using System;
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    public class CoverPageBlockViewModel : BlockViewModel
    {
        /// <summary>
        /// Casts the base Model on each access; the constructor stores a cover page block there, so
        /// the cast holds as long as Model keeps that block.
        /// </summary>
        private CoverPageBlock CoverModel => (CoverPageBlock)Model;

        public CoverPageBlockViewModel(CoverPageBlock model) => Model = model;

        public override string DisplayTitle => Title;

        public string Title
        {
            get => CoverModel.Title;
            set { if (CoverModel.Title == value) return; CoverModel.Title = value; OnPropertyChanged(nameof(Title)); }
        }

        public string Subtitle
        {
            get => CoverModel.Subtitle;
            set { if (CoverModel.Subtitle == value) return; CoverModel.Subtitle = value; OnPropertyChanged(nameof(Subtitle)); }
        }

        public string ProjectName
        {
            get => CoverModel.ProjectName;
            set { if (CoverModel.ProjectName == value) return; CoverModel.ProjectName = value; OnPropertyChanged(nameof(ProjectName)); }
        }

        public string ClientName
        {
            get => CoverModel.ClientName;
            set { if (CoverModel.ClientName == value) return; CoverModel.ClientName = value; OnPropertyChanged(nameof(ClientName)); }
        }

        public string Engineer
        {
            get => CoverModel.Engineer;
            set { if (CoverModel.Engineer == value) return; CoverModel.Engineer = value; OnPropertyChanged(nameof(Engineer)); }
        }

        public string Reference
        {
            get => CoverModel.Reference;
            set { if (CoverModel.Reference == value) return; CoverModel.Reference = value; OnPropertyChanged(nameof(Reference)); }
        }

        public string Revision
        {
            get => CoverModel.Revision;
            set { if (CoverModel.Revision == value) return; CoverModel.Revision = value; OnPropertyChanged(nameof(Revision)); }
        }

        public DateTime Date
        {
            get => CoverModel.Date;
            // The date change also re-announces DateDisplay, because that text is derived from the
            // same date.
            set { if (CoverModel.Date == value) return; CoverModel.Date = value; OnPropertyChanged(nameof(Date)); OnPropertyChanged(nameof(DateDisplay)); }
        }

        /// <summary>
        /// Formats as year-month-day with no time part, so changing only the time of day leaves
        /// this text unchanged.
        /// </summary>
        public string DateDisplay => CoverModel.Date.ToString("yyyy-MM-dd");
    }
}
