using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class ImportSheetTests : FormTest
    {
        static readonly string[] Columns = { "ColumnFrame", "ColumnGroup", "ColumnGroupIndex", "ColumnGroupDelay", "ColumnX", "ColumnY", "ColumnWidth", "ColumnHeight", "ColumnName" };

        [Fact]
        public void ASavedSheetComesBackAsLayersAndRows()
        {
            ImportGroupedPair();
            Answers.SaveFileName = Path.Combine(Folder, "sheet.UITex");
            Click("buttonExportUITex");
            Answers.MessageAnswer = DialogResult.No;

            Click("buttonImportUITex");

            Assert.StartsWith("此操作将清除所有正在处理的工作", Assert.Single(Answers.Messages));
            Assert.Equal(Answers.SaveFileName, Helpers.Get<ToolStripStatusLabel>(Form, "toolStripStatusLabelFilename").Text);
            Assert.Equal(new[] { "0", "0", "1", "", "0", "0", "40", "30", "a.tga" }, Row(0, Columns));
            Assert.Equal(new[] { "1", "0", "0", "7", "40", "0", "20", "10", "b.tga" }, Row(1, Columns));
            Assert.Equal(new System.Drawing.Point(40, 0), Layer(1).Location);
            Helpers.AssertPixels(1, Layer(0).Bitmap);
            Helpers.AssertPixels(2, Layer(1).Bitmap);
        }

        [Fact]
        public void ASheetWithoutItsTgaOrWithoutTheSignatureAddsNoRow()
        {
            File.WriteAllBytes(Path.Combine(Folder, "alone.UITex"), new byte[0x5C]);
            File.WriteAllBytes(Path.Combine(Folder, "unsigned.UITex"), new byte[0x5C]);
            Helpers.MakeTga(Folder, "unsigned.tga", 4, 4, 32, 1);

            Helpers.Call(Form, "ImportUITexFile", Path.Combine(Folder, "alone.UITex"));
            Helpers.Call(Form, "ImportUITexFile", Path.Combine(Folder, "unsigned.UITex"));

            Assert.Equal(0, Grid.Rows.Count);
            Assert.Equal("", Helpers.Get<ToolStripStatusLabel>(Form, "toolStripStatusLabelFilename").Text);
            Assert.Equal(2, Answers.Messages.Count);
            Assert.StartsWith("没有与 UITex 文件配对的 Tga 文件", Answers.Messages[0]);
            Assert.StartsWith("不是有效的 UITex 格式文件", Answers.Messages[1]);
        }
    }
}
