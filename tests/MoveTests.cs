using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class MoveTests : FormTest
    {
        void Mouse(FlickFreeLayer layer, string handler, int x, int y)
        {
            Cursor.Position = Canvas.PointToScreen(new Point(x, y));
            Point inLayer = new Point(x - layer.Left, y - layer.Top);
            Helpers.Call(layer, handler, new MouseEventArgs(MouseButtons.Left, 1, inLayer.X, inLayer.Y, 0));
        }

        [Fact]
        public void ALayerFollowsTheMouseInsideTheCanvasAndGoesBackWhenDroppedOnAnother()
        {
            Import(Helpers.MakeTga(Folder, "a.tga", 40, 30, 32, 1), Helpers.MakeTga(Folder, "b.tga", 40, 30, 32, 2));
            FlickFreeLayer a = Layer(0);

            Mouse(a, "OnMouseDown", 10, 10);
            Mouse(a, "OnMouseMove", 110, 210);
            Assert.Equal(new Point(100, 200), a.Location);
            Mouse(a, "OnMouseMove", Canvas.Width + 50, Canvas.Height + 50);
            Assert.Equal(new Point(Canvas.Width - 40, Canvas.Height - 30), a.Location);
            Mouse(a, "OnMouseUp", Canvas.Width + 50, Canvas.Height + 50);
            Assert.Equal((Canvas.Width - 40).ToString(), Cell(0, "ColumnX"));
            Assert.Equal((Canvas.Height - 30).ToString(), Cell(0, "ColumnY"));

            Mouse(a, "OnMouseDown", a.Left + 5, a.Top + 5);
            Mouse(a, "OnMouseMove", 205, 205);
            Mouse(a, "OnMouseMove", 55, 15);
            Assert.Equal(new Point(50, 10), a.Location);
            Mouse(a, "OnMouseUp", 55, 15);

            Assert.Equal(new Point(200, 200), a.Location);
            Assert.Equal(new[] { "200", "200" }, new[] { Cell(0, "ColumnX"), Cell(0, "ColumnY") });
            Assert.Equal(new Point(40, 0), Layer(1).Location);
        }
    }
}
