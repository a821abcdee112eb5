using System;
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class HoverTests : FormTest
    {
        [Fact]
        public void HoveringARowHighlightsItsLayerAndHoveringALayerSelectsItsRow()
        {
            Import(Helpers.MakeTga(Folder, "a.tga", 8, 6, 32, 1), Helpers.MakeTga(Folder, "b.tga", 8, 6, 32, 2));

            Helpers.Call(Grid, "OnCellMouseEnter", new DataGridViewCellEventArgs(0, 1));
            Assert.True(Layer(1).MouseFocusedInList);
            Assert.False(Layer(0).MouseFocusedInList);
            Assert.Equal("b.tga", Status);
            Helpers.Call(Grid, "OnCellMouseLeave", new DataGridViewCellEventArgs(0, 1));
            Assert.False(Layer(1).MouseFocusedInList);
            Assert.Equal("", Status);

            Helpers.Call(Layer(1), "OnMouseEnter", EventArgs.Empty);
            Assert.Same(Grid.Rows[1].Cells[0], Assert.Single(Grid.SelectedCells));
            Assert.Equal("b.tga", Status);
            Helpers.Call(Layer(1), "OnMouseLeave", EventArgs.Empty);
            Assert.Empty(Grid.SelectedCells);
            Assert.Equal("", Status);
        }
    }
}
