using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace DataAcquisition.Services.Dialogs
{
    /// <summary>
    /// Service for displaying dialog boxes and message boxes.
    /// Provides a centralized interface for all dialog operations.
    /// </summary>
    public interface IDialogService
    {
        // ========== Information Dialogs ==========

        /// <summary>
        /// Shows an "About" dialog with application information.
        /// </summary>
        void ShowAbout();

        /// <summary>
        /// Shows an information message box.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        void ShowInfo(string message, string title = "Information");

        /// <summary>
        /// Shows an information message box asynchronously.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        Task ShowInfoAsync(string message, string title = "Information");

        /// <summary>
        /// Shows a warning message box.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        void ShowWarning(string message, string title = "Warning");

        /// <summary>
        /// Shows a warning message box asynchronously.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        Task ShowWarningAsync(string message, string title = "Warning");

        /// <summary>
        /// Shows an error message box.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        void ShowError(string message, string title = "Error");

        /// <summary>
        /// Shows an error message box asynchronously.
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <param name="title">The dialog title</param>
        Task ShowErrorAsync(string message, string title = "Error");

        /// <summary>
        /// Shows a scrollable warning dialog with multiple lines of text.
        /// Useful for displaying long lists of missing parameters or warnings.
        /// </summary>
        /// <param name="messageLines">List of text lines to display (without bullets - they are added automatically)</param>
        /// <param name="title">The dialog title</param>
        void ShowScrollableWarning(List<string> messageLines, string title = "Warning");

        // ========== Confirmation Dialogs ==========

        /// <summary>
        /// Shows a Yes/No confirmation dialog.
        /// </summary>
        /// <param name="message">The question to ask</param>
        /// <param name="title">The dialog title</param>
        /// <returns>True if user clicked Yes, false if No</returns>
        bool ShowConfirm(string message, string title = "Confirmation");

        /// <summary>
        /// Shows a Yes/No confirmation dialog asynchronously.
        /// </summary>
        /// <param name="message">The question to ask</param>
        /// <param name="title">The dialog title</param>
        /// <returns>True if user clicked Yes, false if No</returns>
        Task<bool> ShowConfirmAsync(string message, string title = "Confirmation");

        /// <summary>
        /// Shows a confirmation dialog with custom buttons.
        /// </summary>
        /// <param name="message">The question to ask</param>
        /// <param name="title">The dialog title</param>
        /// <param name="buttons">The buttons to display</param>
        /// <returns>The result of the message box</returns>
        MessageBoxResult ShowCustomConfirm(
            string message,
            string title = "Confirmation",
            MessageBoxButton buttons = MessageBoxButton.YesNo);

        /// <summary>
        /// Shows a warning dialog with custom Confirm/Cancel buttons.
        /// Returns true if user confirms, false/null if cancelled.
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Warning message with details</param>
        /// <param name="confirmText">Text for confirm button (default: "Confirm")</param>
        /// <param name="cancelText">Text for cancel button (default: "Cancel")</param>
        /// <returns>True if confirmed, null if cancelled</returns>
        bool? ShowWarningWithChoice(
            string title,
            string message,
            string confirmText = "Confirm",
            string cancelText = "Cancel");

        // ========== File Dialogs ==========

        /// <summary>
        /// Shows an "Open File" dialog.
        /// </summary>
        /// <param name="filter">File filter (e.g., "Excel Files|*.xlsx;*.xls")</param>
        /// <returns>Selected file path, or null if cancelled</returns>
        string ShowOpenFileDialog(string filter = "TDMS Files|*.tdms|All files|*.*");

        /// <summary>
        /// Shows an "Open File" dialog asynchronously.
        /// </summary>
        /// <param name="filter">File filter</param>
        /// <returns>Selected file path, or null if cancelled</returns>
        Task<string> ShowOpenFileDialogAsync(string filter = "TDMS Files|*.tdms|All files|*.*");
    }
}
