using System.IO;
using System.Linq;
using Xunit;

namespace UITexMaker.Tests
{
    public class ImportTgaTests : FormTest
    {
        [Fact]
        public void EachTgaBecomesALayerAtTheFirstFreeSpotAndARowInFrameOrder()
        {
            string[] files = Enumerable.Range(0, 11)
                .Select(i => Helpers.MakeTga(Folder, "img" + i.ToString("00") + ".tga", i == 0 ? 40 : 4, i == 0 ? 30 : 3, 32, i))
                .Reverse().ToArray();
            Import(files);

            Assert.Equal(11, Grid.Rows.Count);
            Assert.Equal(Enumerable.Range(0, 11).Select(i => i.ToString()), Grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["ColumnFrame"].Value.ToString()));
            Assert.Equal(new[] { "0", "0", "0", "40", "30", "img00.tga" }, Row(0, "ColumnFrame", "ColumnX", "ColumnY", "ColumnWidth", "ColumnHeight", "ColumnName"));
            Assert.Equal("40", Cell(1, "ColumnX"));
            Assert.Equal(new System.Drawing.Point(40, 0), Layer(1).Location);
            Assert.Same(Layer(0), Canvas.Controls["ffLayer_img00.tga"]);
            Assert.Equal(10, Layer(10).FrameIndex);
            Helpers.AssertPixels(0, Layer(0).Bitmap);
            Helpers.AssertPixels(10, Layer(10).Bitmap);
            Assert.Empty(Answers.Messages);
        }

        [Fact]
        public void MissingRepeatedNonTgaAndNon32BitFilesAreRefusedWithAMessage()
        {
            string a = Helpers.MakeTga(Folder, "a.tga", 4, 4, 32, 1);
            Import(a);
            string notTga = Path.Combine(Folder, "c.tga");
            File.WriteAllText(notTga, "not an image");
            Import(a, Helpers.MakeTga(Folder, "b24.tga", 4, 4, 24, 2), notTga, Path.Combine(Folder, "missing.tga"));

            Assert.Equal(1, Grid.Rows.Count);
            Assert.Equal(4, Answers.Messages.Count);
            Assert.StartsWith("不能重复加载同一图片文件", Answers.Messages[0]);
            Assert.StartsWith("只支持 32 位", Answers.Messages[1]);
            Assert.StartsWith("只支持 TGA 格式", Answers.Messages[2]);
            Assert.StartsWith("指定的文件不存在", Answers.Messages[3]);
        }
    }
}
