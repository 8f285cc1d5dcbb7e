using System;
using System.Collections.Generic;
using System.Data;
using DataAcquisition.ViewModels;
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a statistics table block.
    /// Wraps the <see cref="StatisticsTableBlock"/> model and builds an editable
    /// <see cref="DataTable"/> from the <c>Headers</c> / <c>Rows</c> data so the
    /// view can bind a DataGrid with inline cell editing.
    /// Changes to the DataTable are synced back to the model automatically.
    /// </summary>
    public class StatisticsTableBlockViewModel : BlockViewModel
    {
        /// <summary>
        /// While true, the row event handlers ignore changes so that building the table does not
        /// write back to the model.
        /// </summary>
        private bool _syncing;

        private StatisticsTableBlock TableModel => (StatisticsTableBlock)Model;

        public StatisticsTableBlockViewModel(StatisticsTableBlock model)
        {
            Model = model;
            TableData = BuildDataTable();
            AddRowCommand    = new RelayCommand(ExecuteAddRow);
            RemoveRowCommand = new RelayCommand<DataRowView>(ExecuteRemoveRow, drv => drv != null);
        }

        /// <summary>
        /// Editable DataTable synchronised with the model's Headers and Rows.
        /// Bind this to a DataGrid's ItemsSource; edits are synced back automatically.
        /// </summary>
        public DataTable TableData { get; private set; }

        public RelayCommand AddRowCommand { get; }
        public RelayCommand<DataRowView> RemoveRowCommand { get; }

        public override string DisplayTitle => Title;

        /// <summary>
        /// Optional title displayed above the table in the report.
        /// Setter updates the underlying model and notifies the view.
        /// </summary>
        public string Title
        {
            get => TableModel.Title;
            set
            {
                if (TableModel.Title == value) return;
                TableModel.Title = value;
                OnPropertyChanged(nameof(Title));
                RaiseContentModified();
            }
        }

        // ── DataTable construction ────────────────────────────────

        /// <summary>
        /// Builds a DataTable whose columns mirror the model's Headers and
        /// whose rows mirror the model's Rows. A default header row is
        /// created if the model has no headers yet.
        /// </summary>
        private DataTable BuildDataTable()
        {
            // The flag is reset in finally so that a failed build cannot leave syncing permanently
            // switched off.
            _syncing = true;
            try
            {
                var dt = new DataTable();

                var headers = TableModel.Headers;
                if (headers == null || headers.Count == 0)
                {
                    // Provide a sensible default
                    headers = new List<string> { "Parameter", "Value" };
                    // The default headers are written back to the model so that the model and the
                    // table agree on the column count.
                    TableModel.Headers = headers;
                }

                foreach (var header in headers)
                {
                    // Column names must differ, also in more than letter case, so a repeated
                    // header gets a number in the table; the model's headers keep their text.
                    var name = header ?? string.Empty;
                    for (int n = 2; dt.Columns.Contains(name); n++)
                        name = $"{header} ({n})";
                    dt.Columns.Add(new DataColumn(name, typeof(string)));
                }

                if (TableModel.Rows != null)
                {
                    foreach (var row in TableModel.Rows)
                    {
                        var dr = dt.NewRow();
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // Short rows are padded with empty cells, and cells beyond the header
                            // count are dropped. A null row becomes a row of empty cells.
                            var cell = (row != null && i < row.Count) ? row[i] : string.Empty;
                            dr[i] = cell ?? string.Empty;
                        }
                        dt.Rows.Add(dr);
                    }
                }

                // Subscribe to changes so edits are synced back to the model
                dt.RowChanged  += OnRowChanged;
                // Handlers are attached only after the initial rows are added, so loading fires no
                // sync.
                dt.RowDeleted  += OnRowDeleted;

                return dt;
            }
            finally
            {
                _syncing = false;
            }
        }

        // ── Bidirectional sync ─────────────────────────────────────

        private void OnRowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (_syncing) return;
            // Only Add and Change actions sync; Commit and other actions, such as those raised by
            // AcceptChanges, are ignored.
            if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change)
            {
                SyncToModel();
                RaiseContentModified();
            }
        }

        private void OnRowDeleted(object sender, DataRowChangeEventArgs e)
        {
            if (_syncing) return;
            SyncToModel();
            RaiseContentModified();
        }

        /// <summary>
        /// Rebuilds the whole Rows list from the table on each edit. Every row gets exactly one
        /// cell per column.
        /// </summary>
        private void SyncToModel()
        {
            var newRows = new List<List<string>>();
            foreach (DataRow dr in TableData.Rows)
            {
                // Rows marked deleted but not yet accepted cannot be read, so they are skipped.
                if (dr.RowState == DataRowState.Deleted) continue;
                var cells = new List<string>();
                foreach (DataColumn col in TableData.Columns)
                    cells.Add(dr[col]?.ToString() ?? string.Empty);
                newRows.Add(cells);
            }
            TableModel.Rows = newRows;
        }

        // ── Command implementations ───────────────────────────────

        private void ExecuteAddRow()
        {
            var row = TableData.NewRow();
            for (int i = 0; i < TableData.Columns.Count; i++)
                row[i] = string.Empty;
            TableData.Rows.Add(row);
        }

        private void ExecuteRemoveRow(DataRowView drv)
        {
            if (drv == null) return;
            // Delete raises RowDeleted, and the sync skips that row. AcceptChanges then removes it
            // from the table physically.
            drv.Row.Delete();
            TableData.AcceptChanges();
        }
    }
}
