/*
 * Tests the canvas's drag handling: plain text is refused with effect None, a file-drop list is
 * accepted with All, and dropping it imports one row named after the file, whose layer holds the
 * generated pixels.
 */
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class DropTests : FormTest
    {
        static DragEventArgs Drag(IDataObject data)
        {
            // Only the data and the allowed effects matter here; the key state and position are
            // zero.
            return new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }

        [Fact]
        public void DroppedFilesAreAcceptedAndImportedOtherDataIsNot()
        {
            DataObject files = new DataObject(DataFormats.FileDrop, new[] { Helpers.MakeTga(Folder, "a.tga", 8, 6, 32, 3) });
            DragEventArgs text = Drag(new DataObject(DataFormats.Text, "a.tga"));
            // The enter and drop handlers are driven directly on the canvas, without a real drag.
            Helpers.Call(Canvas, "OnDragEnter", text);
            Assert.Equal(DragDropEffects.None, text.Effect);
            DragEventArgs enter = Drag(files);
            Helpers.Call(Canvas, "OnDragEnter", enter);
            Assert.Equal(DragDropEffects.All, enter.Effect);

            Helpers.Call(Canvas, "OnDragDrop", Drag(files));

            Assert.Equal(1, Grid.Rows.Count);
            Assert.Equal("a.tga", Cell(0, "ColumnName"));
            Helpers.AssertPixels(3, Layer(0).Bitmap);
        }
    }
}
