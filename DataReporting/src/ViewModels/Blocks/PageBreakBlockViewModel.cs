using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a page-break block.
    /// </summary>
    public class PageBreakBlockViewModel : BlockViewModel
    {
        /// <summary>
        /// Has no editable state; the block only marks where a page break goes.
        /// </summary>
        public PageBreakBlockViewModel(PageBreakBlock model)
        {
            Model = model;
        }
    }
}
