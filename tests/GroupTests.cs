using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class GroupTests : FormTest
    {
        void Delete(int row, string column)
        {
            Grid.CurrentCell = Grid.Rows[row].Cells[column];
            Helpers.Call(Grid, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        }

        static readonly string[] Columns = { "ColumnFrame", "ColumnGroup", "ColumnGroupIndex", "ColumnGroupDelay", "ColumnX" };

        [Fact]
        public void GroupCellsKeepTheirValuesAndDeleteClearsOnlyThem()
        {
            ImportGroupedPair();
            Assert.Equal(new[] { "0", "5", "2", "", "0" }, Row(0, Columns));
            Assert.Equal(new[] { "1", "5", "1", "7", "40" }, Row(1, Columns));

            Delete(1, "ColumnFrame");
            Delete(1, "ColumnX");
            Assert.Equal(new[] { "1", "5", "1", "7", "40" }, Row(1, Columns));
            Delete(1, "ColumnGroup");
            Delete(1, "ColumnGroupIndex");
            Delete(1, "ColumnGroupDelay");
            Assert.Equal(new[] { "1", "", "", "", "40" }, Row(1, Columns));
            Assert.Equal(new[] { "0", "5", "2", "", "0" }, Row(0, Columns));

            Grid.Rows[0].Cells["ColumnGroup"].Value = null;
            Assert.Equal("", Cell(0, "ColumnGroup"));
        }
    }
}
