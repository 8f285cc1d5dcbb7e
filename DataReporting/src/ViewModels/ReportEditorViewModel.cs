using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DataAcquisition.Services;
using DataAcquisition.ViewModels;
using DataReporting.Models;
using DataReporting.Services;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.ViewModels
{
    /// <summary>
    /// Editor of one open report: one block view model per document block, kept in the same order
    /// as Document.Blocks. Structural changes (move, delete, add, duplicate, restore) can be undone.
    /// </summary>
    public class ReportEditorViewModel : BaseViewModel
    {
        private readonly IReportStorageService _storageService;
        private readonly Stack<List<BlockViewModel>> _undo = new Stack<List<BlockViewModel>>();
        private readonly Stack<List<BlockViewModel>> _redo = new Stack<List<BlockViewModel>>();
        private BlockViewModel? _selectedBlock;
        private string? _searchText;

        public ReportEditorViewModel(ReportDocument document, IReportStorageService storageService)
        {
            Document = document;
            _storageService = storageService;
            Blocks = new ObservableCollection<BlockViewModel>(document.Blocks.Select(CreateBlockViewModel));
            Revisions = new ObservableCollection<ReportRevision>(document.Revisions);

            SaveCommand = new RelayCommand(Save);
            RemoveBlockCommand = new RelayCommand<BlockViewModel>(DeleteBlock);
            UndoCommand = new RelayCommand(() => Restore(_undo, _redo), () => CanUndo);
            RedoCommand = new RelayCommand(() => Restore(_redo, _undo), () => CanRedo);
            RestoreRevisionCommand = new RelayCommand<ReportRevision>(rev =>
                Change(CopyBlocks(rev.Blocks).Select(CreateBlockViewModel).ToList()));
        }

        public ReportDocument Document { get; }

        public ObservableCollection<BlockViewModel> Blocks { get; }

        public ObservableCollection<ReportRevision> Revisions { get; }

        /// <summary>
        /// Set by the editor panel; scrolls the panel to a block.
        /// </summary>
        public Action<BlockViewModel>? ScrollToBlockDelegate { get; set; }

        /// <summary>
        /// Keeps IsSelected of the old and the new block in step.
        /// </summary>
        public BlockViewModel? SelectedBlock
        {
            get => _selectedBlock;
            set
            {
                var old = _selectedBlock;
                if (!SetProperty(ref _selectedBlock, value)) return;
                if (old != null) old.IsSelected = false;
                if (value != null) value.IsSelected = true;
            }
        }

        /// <summary>
        /// Blocks whose card title contains the text (ignoring case) are highlighted, and the panel
        /// scrolls to the first of them; empty text clears every highlight.
        /// </summary>
        public string? SearchText
        {
            get => _searchText;
            set
            {
                if (!SetProperty(ref _searchText, value)) return;
                foreach (var block in Blocks)
                    block.IsHighlighted = !string.IsNullOrEmpty(value) &&
                        (block.DisplayTitle ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                var first = Blocks.FirstOrDefault(b => b.IsHighlighted);
                if (first != null) ScrollToBlockDelegate?.Invoke(first);
            }
        }

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;

        public RelayCommand SaveCommand { get; }
        public RelayCommand<BlockViewModel> RemoveBlockCommand { get; }
        /// <summary>The same delete as RemoveBlockCommand (the window's Delete key).</summary>
        public RelayCommand<BlockViewModel> DeleteBlockCommand => RemoveBlockCommand;
        public RelayCommand UndoCommand { get; }
        public RelayCommand RedoCommand { get; }
        public RelayCommand<ReportRevision> RestoreRevisionCommand { get; }

        /// <summary>
        /// One entry per section header, in document order.
        /// </summary>
        public IList<ReportSectionInfo> GetSectionList()
        {
            return Document.Blocks.OfType<SectionHeaderBlock>()
                .Select(s => new ReportSectionInfo { Id = s.Id, Title = s.Title, Level = s.Level })
                .ToList();
        }

        /// <summary>
        /// Appends a block sent from another module.
        /// </summary>
        public void AddExternalBlock(ReportBlock block)
        {
            var list = Blocks.ToList();
            list.Add(CreateBlockViewModel(block));
            Change(list);
        }

        /// <summary>
        /// Inserts a block right after the section header with the given Id, or appends it when no
        /// block has that Id.
        /// </summary>
        public void AddExternalBlockAfterSection(ReportBlock block, string sectionId)
        {
            var list = Blocks.ToList();
            var index = list.FindIndex(b => b.Model.Id == sectionId);
            list.Insert(index < 0 ? list.Count : index + 1, CreateBlockViewModel(block));
            Change(list);
        }

        /// <summary>
        /// Moves a block to its final index (counted after it is taken out).
        /// </summary>
        public void MoveBlockToIndex(BlockViewModel block, int newIndex)
        {
            var list = Blocks.ToList();
            list.Remove(block);
            list.Insert(newIndex, block);
            Change(list);
        }

        /// <summary>
        /// Records a revision of what is saved in the document and in Revisions, then saves.
        /// </summary>
        private void Save()
        {
            var revision = new ReportRevision
            {
                Version = Document.CurrentRevision,
                RevisionNumber = Document.Revisions.Count + 1,
                Date = DateTime.Now,
                Author = Document.Author,
                Status = Document.Status,
                Blocks = CopyBlocks(Document.Blocks)
            };
            Document.Revisions.Add(revision);
            Revisions.Add(revision);
            _storageService.Save(Document);
        }

        private void DeleteBlock(BlockViewModel block)
        {
            Change(Blocks.Where(b => b != block).ToList());
        }

        private void MoveBy(BlockViewModel block, int step)
        {
            var index = Blocks.IndexOf(block) + step;
            if (index >= 0 && index < Blocks.Count)
                MoveBlockToIndex(block, index);
        }

        private void Duplicate(BlockViewModel block)
        {
            var copy = CopyBlocks(new List<ReportBlock> { block.Model })[0];
            copy.Id = Guid.NewGuid().ToString();
            var list = Blocks.ToList();
            list.Insert(list.IndexOf(block) + 1, CreateBlockViewModel(copy));
            Change(list);
        }

        /// <summary>
        /// Records the current order for undo, then shows the new one.
        /// </summary>
        private void Change(List<BlockViewModel> blocks)
        {
            _undo.Push(Blocks.ToList());
            _redo.Clear();
            SetBlocks(blocks);
        }

        private void Restore(Stack<List<BlockViewModel>> from, Stack<List<BlockViewModel>> to)
        {
            if (from.Count == 0) return;
            to.Push(Blocks.ToList());
            SetBlocks(from.Pop());
        }

        /// <summary>
        /// Brings Blocks and Document.Blocks to the given order and renumbers Order to the list index;
        /// Blocks is changed in place, so the views of blocks that stay are kept. A selected block that
        /// is no longer shown is deselected.
        /// </summary>
        private void SetBlocks(List<BlockViewModel> blocks)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                blocks[i].Model.Order = i;
                int at = Blocks.IndexOf(blocks[i]);
                if (at < 0)
                    Blocks.Insert(i, blocks[i]);
                else if (at != i)
                    Blocks.Move(at, i);
            }
            while (Blocks.Count > blocks.Count)
                Blocks.RemoveAt(Blocks.Count - 1);
            Document.Blocks = blocks.Select(b => b.Model).ToList();
            if (SelectedBlock != null && !blocks.Contains(SelectedBlock)) SelectedBlock = null;
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        private BlockViewModel CreateBlockViewModel(ReportBlock block)
        {
            BlockViewModel vm = block switch
            {
                SectionHeaderBlock b => new SectionHeaderBlockViewModel(b),
                TextBlock b => new TextBlockViewModel(b),
                ImageBlock b => new ImageBlockViewModel(b),
                StatisticsTableBlock b => new StatisticsTableBlockViewModel(b),
                PageBreakBlock b => new PageBreakBlockViewModel(b),
                CoverPageBlock b => new CoverPageBlockViewModel(b),
                ChecklistBlock b => new ChecklistBlockViewModel(b),
                SignatureBlock b => new SignatureBlockViewModel(b),
                TableOfContentsBlock b => new TableOfContentsBlockViewModel(b),
                _ => throw new NotSupportedException(block.GetType().Name)
            };
            vm.DeleteRequested += (s, e) => DeleteBlock(vm);
            vm.MoveUpRequested += (s, e) => MoveBy(vm, -1);
            vm.MoveDownRequested += (s, e) => MoveBy(vm, 1);
            vm.DuplicateRequested += (s, e) => Duplicate(vm);
            return vm;
        }

        /// <summary>
        /// Deep copy through the data contract (ReportBlock lists its block types as known types).
        /// </summary>
        private static List<ReportBlock> CopyBlocks(List<ReportBlock> blocks)
        {
            var serializer = new DataContractSerializer(typeof(List<ReportBlock>));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, blocks);
            stream.Position = 0;
            return (List<ReportBlock>)serializer.ReadObject(stream)!;
        }
    }
}
