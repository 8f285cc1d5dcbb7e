using System.Linq;
using DataReporting.Models;
using DataReporting.Services;
using DataReporting.ViewModels;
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

            editor.MoveBlockToIndex(editor.Blocks[2], 0);
            Assert.Equal(new ReportBlock[] { s2, s1, text }, doc.Blocks);
            Assert.Equal(new[] { 0, 1, 2 }, doc.Blocks.Select(b => b.Order));

            editor.RemoveBlockCommand.Execute(editor.Blocks[2]);
            Assert.Equal(new ReportBlock[] { s2, s1 }, doc.Blocks);
            editor.UndoCommand.Execute(null);
            Assert.Equal(new ReportBlock[] { s2, s1, text }, doc.Blocks);
            Assert.Same(text, editor.Blocks[2].Model);
            Assert.True(editor.CanRedo);

            var image = new ImageBlock { Caption = "chart", ImageData = new byte[] { 1, 2, 3 } };
            editor.AddExternalBlockAfterSection(image, s1.Id);
            Assert.Equal(new ReportBlock[] { s2, s1, image, text }, doc.Blocks);
            Assert.False(editor.CanRedo);
            Assert.Equal(new[] { "s2", "s1" }, editor.GetSectionList().Select(s => s.Title));

            editor.SaveCommand.Execute(null);
            var loaded = storage.Load(doc.Id);
            Assert.Equal(new[] { s2.Id, s1.Id, image.Id, text.Id }, loaded.Blocks.Select(b => b.Id));
            Assert.Equal(new[] { 0, 1, 2, 3 }, loaded.Blocks.Select(b => b.Order));
            Assert.Equal(new byte[] { 1, 2, 3 }, ((ImageBlock)loaded.Blocks[2]).ImageData);
        }

        [Fact]
        public void AddExternalBlockAfterSection_UnknownSection_Appends()
        {
            var s1 = new SectionHeaderBlock { Title = "s1", Level = 1 };
            var doc = new ReportDocument();
            doc.Blocks.Add(s1);
            var editor = new ReportEditorViewModel(doc, new ReportStorageService());

            var image = new ImageBlock();
            editor.AddExternalBlockAfterSection(image, "no-such-section");
            Assert.Equal(new ReportBlock[] { s1, image }, doc.Blocks);
            Assert.Equal(1, image.Order);
        }
    }
}
