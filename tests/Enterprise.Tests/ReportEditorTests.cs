/*
 * Drives the report editor view model through edits, undo and redo, search, saving and revisions,
 * and checks each result on the underlying ReportDocument rather than only on the view models.
 * Saved reports are read back with storage Load by document id, in one test through a fresh
 * ReportStorageService, which shows the data outlives the service instance.
 */
using System.Collections.Generic;
using System.Linq;
using DataReporting.Models;
using DataReporting.Services;
using DataReporting.ViewModels;
using DataReporting.ViewModels.Blocks;
using Xunit;

namespace Enterprise.Tests
{
    public class ReportEditorTests
    {
        [Fact]
        public void Editor_MovesDeletesUndoesAndInsertsAfterSection_ThenSavesThroughStorage()
        {
            var s1 = new SectionHeaderBlock { Title = "s1", Level = 1 };
            var text = new TextBlock { PlainText = "body" };
            var s2 = new SectionHeaderBlock { Title = "s2", Level = 2 };
            var doc = new ReportDocument { Title = "Editor test" };
            doc.Blocks.AddRange(new ReportBlock[] { s1, text, s2 });
            var storage = new ReportStorageService();
            var editor = new ReportEditorViewModel(doc, storage);

            // s1, text, s2 becomes s2, s1, text, and every block's Order is renumbered to match
            // its new index.
            editor.MoveBlockToIndex(editor.Blocks[2], 0);
            Assert.Equal(new ReportBlock[] { s2, s1, text }, doc.Blocks);
            Assert.Equal(new[] { 0, 1, 2 }, doc.Blocks.Select(b => b.Order));

            editor.RemoveBlockCommand.Execute(editor.Blocks[2]);
            Assert.Equal(new ReportBlock[] { s2, s1 }, doc.Blocks);
            // Undo puts text back at index 2 with a view model wrapping the same model instance,
            // and makes redo available.
            editor.UndoCommand.Execute(null);
            Assert.Equal(new ReportBlock[] { s2, s1, text }, doc.Blocks);
            Assert.Same(text, editor.Blocks[2].Model);
            Assert.True(editor.CanRedo);

            var image = new ImageBlock { Caption = "chart", ImageData = new byte[] { 1, 2, 3 } };
            // The image goes directly after the s1 header, ahead of the text that follows it, and
            // this new edit clears the redo history.
            editor.AddExternalBlockAfterSection(image, s1.Id);
            Assert.Equal(new ReportBlock[] { s2, s1, image, text }, doc.Blocks);
            Assert.False(editor.CanRedo);
            Assert.Equal(new[] { "s2", "s1" }, editor.GetSectionList().Select(s => s.Title));

            // The loaded copy keeps the block order, the renumbered Orders 0 to 3 and the image
            // bytes.
            editor.SaveCommand.Execute(null);
            var loaded = storage.Load(doc.Id);
            Assert.Equal(new[] { s2.Id, s1.Id, image.Id, text.Id }, loaded.Blocks.Select(b => b.Id));
            Assert.Equal(new[] { 0, 1, 2, 3 }, loaded.Blocks.Select(b => b.Order));
            Assert.Equal(new byte[] { 1, 2, 3 }, ((ImageBlock)loaded.Blocks[2]).ImageData);
        }

        [Fact]
        public void Save_RecordsRevisionsStoredWithReport_AndRestoringTheFirstBringsItsBlocksBack()
        {
            var text = new TextBlock { PlainText = "first" };
            var section = new SectionHeaderBlock { Title = "s1", Level = 1 };
            var doc = new ReportDocument { Title = "Revision test", Author = "tester" };
            doc.Blocks.Add(text);
            var editor = new ReportEditorViewModel(doc, new ReportStorageService());

            editor.AddExternalBlock(section);
            // The first save records revision 1 with text and section; the second, after the text
            // edit and the section's removal, records revision 2 with one block.
            editor.SaveCommand.Execute(null);
            text.PlainText = "second";
            editor.RemoveBlockCommand.Execute(editor.Blocks[1]);
            editor.SaveCommand.Execute(null);

            var loaded = new ReportStorageService().Load(doc.Id);
            Assert.Equal(new[] { 1, 2 }, loaded.Revisions.Select(r => r.RevisionNumber));
            Assert.Equal("tester", loaded.Revisions[0].Author);
            Assert.Single(loaded.Revisions[1].Blocks);

            var reopened = new ReportEditorViewModel(loaded, new ReportStorageService());
            // Restoring revision 1 brings back both blocks and the text "first", so the revision
            // holds a snapshot and not the later-edited text object.
            reopened.RestoreRevisionCommand.Execute(reopened.Revisions[0]);
            Assert.Equal(new[] { text.Id, section.Id }, loaded.Blocks.Select(b => b.Id));
            Assert.Equal("first", ((TextBlock)loaded.Blocks[0]).PlainText);
        }

        [Fact]
        public void Search_HighlightsMatchingBlocks_AndScrollsToTheFirst()
        {
            var doc = new ReportDocument();
            doc.Blocks.AddRange(new ReportBlock[]
            {
                new SectionHeaderBlock { Title = "Intro" },
                new SectionHeaderBlock { Title = "Vibration results" },
                new SectionHeaderBlock { Title = "More RESULTS" }
            });
            var editor = new ReportEditorViewModel(doc, new ReportStorageService());
            var scrolledTo = new System.Collections.Generic.List<string>();
            editor.ScrollToBlockDelegate = b => scrolledTo.Add(b.DisplayTitle);

            // Matching ignores case, so both titles containing "results" light up and only the
            // first match is scrolled to; clearing the text removes every highlight without
            // another scroll.
            editor.SearchText = "results";
            Assert.Equal(new[] { false, true, true }, editor.Blocks.Select(b => b.IsHighlighted));
            editor.SearchText = "";
            Assert.DoesNotContain(editor.Blocks, b => b.IsHighlighted);
            Assert.Equal(new[] { "Vibration results" }, scrolledTo);
        }

        [Fact]
        public void BlockViewModels_TextEditFlagsModified_StatisticsTableTakesEqualHeaders()
        {
            var text = new TextBlockViewModel(new TextBlock());
            int modified = 0;
            text.ContentModified += (s, e) => modified++;
            // One RtfContent change raises ContentModified once.
            text.RtfContent = @"{\rtf1 edited}";
            Assert.Equal(1, modified);

            // The headers differ only in case or repeat outright, and DataTable column names are
            // compared without case by default, yet all three values still land in one row in
            // order.
            var table = new StatisticsTableBlockViewModel(new StatisticsTableBlock
            {
                Headers = { "Value", "value", "Value" }, Rows = { new List<string> { "1", "2", "3" } }
            });
            Assert.Equal(new object[] { "1", "2", "3" }, table.TableData.Rows[0].ItemArray);
        }

        [Fact]
        public void AddExternalBlockAfterSection_UnknownSection_Appends()
        {
            var s1 = new SectionHeaderBlock { Title = "s1", Level = 1 };
            var doc = new ReportDocument();
            doc.Blocks.Add(s1);
            var editor = new ReportEditorViewModel(doc, new ReportStorageService());

            var image = new ImageBlock();
            // An unknown section id appends the block at the end, and its Order is its index, 1.
            editor.AddExternalBlockAfterSection(image, "no-such-section");
            Assert.Equal(new ReportBlock[] { s1, image }, doc.Blocks);
            Assert.Equal(1, image.Order);
        }
    }
}
