using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class SaveTests : FormTest
    {
        [Fact]
        public void SaveWritesTheFrameTableTheMergedTgaAndTheListingSideBySide()
        {
            ImportGroupedPair();
            string sheet = Path.Combine(Folder, "out", "sheet.UITex");
            Directory.CreateDirectory(Path.GetDirectoryName(sheet));
            Answers.SaveFileName = sheet;

            Click("buttonExportUITex");

            Assert.Empty(Answers.Messages);
            Assert.Equal(new[] { "a.tga", "b.tga" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "sheet.UITex", "sheet.tga", "sheet.txt" }, Directory.GetFiles(Path.GetDirectoryName(sheet)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            byte[] b = File.ReadAllBytes(sheet);
            Func<int, int> at = offset => BitConverter.ToInt32(b, offset);
            Assert.Equal("UI", Encoding.ASCII.GetString(b, 0, 2));
            Assert.Equal(1, BitConverter.ToInt16(b, 2));
            Assert.Equal(new[] { 60, 30, 2, 1, b.Length }, new[] { at(4), at(8), at(12), at(16), at(20) });
            Assert.Equal("sheet.tga", Encoding.ASCII.GetString(b, 24, 64).TrimEnd('\0'));
            // Frame records of 20 bytes from 0x5C; the group table takes the last record's spare 4 bytes.
            Assert.Equal(new[] { 0, 0, 40, 30, 0, 40, 0, 20, 10, 2, 1, 7, 0, 0 },
                Enumerable.Range(0, 14).Select(i => at(0x5C + i * 4)));
            Assert.Equal(0x5C + 14 * 4, b.Length);

            Assert.Equal(new[] {
                "Farme\tGroup\tGroupIndex\tGroupFrameDelay\tLeft\tTop\tWidth\tHeight\tName",
                "0\t5\t2\t\t0\t0\t40\t30\ta.tga",
                "1\t5\t1\t7\t40\t0\t20\t10\tb.tga" }, File.ReadAllLines(Path.Combine(Folder, "out", "sheet.txt")));

            System.Drawing.Color[,] tga = Helpers.ReadTga(Path.Combine(Folder, "out", "sheet.tga"));
            Assert.Equal(60, tga.GetLength(0));
            Assert.Equal(30, tga.GetLength(1));
            Assert.Equal(Helpers.Pattern(1, 39, 29), tga[39, 29]);
            Assert.Equal(Helpers.Pattern(2, 0, 9), tga[40, 9]);
            Assert.Equal(Helpers.Pattern(2, 19, 0), tga[59, 0]);
            Assert.Equal(0, tga[45, 15].A);
        }

        [Fact]
        public void SaveWritesOnlyTickedFilesAndNothingForNoRowsOrAGroupWithoutGIndex()
        {
            string sheet = Path.Combine(Folder, "sheet.UITex");
            Helpers.Get<ToolStripStatusLabel>(Form, "toolStripStatusLabelFilename").Text = sheet;
            Click("buttonExportUITex");
            Assert.StartsWith("还没有任何可以用来保存的图像数据", Assert.Single(Answers.Messages));

            Import(Helpers.MakeTga(Folder, "a.tga", 4, 4, 32, 1));
            Edit(0, "ColumnGroup", "1");
            Click("buttonExportUITex");
            Assert.Equal(2, Answers.Messages.Count);
            Assert.Contains("没有填写相应的分组序号", Answers.Messages[1]);
            Assert.False(File.Exists(sheet));

            Edit(0, "ColumnGroup", "");
            Helpers.Get<CheckBox>(Form, "checkBoxExportUITex").Checked = false;
            Helpers.Get<CheckBox>(Form, "checkBoxExportTxt").Checked = false;
            Click("buttonExportUITex");
            Assert.Equal(2, Answers.Messages.Count);
            Assert.Equal(new[] { "a.tga", "sheet.tga" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n));

            // An empty string still takes its whole fixed-width field.
            object file = Activator.CreateInstance(typeof(FlickFreeLayer).Assembly.GetType("UITexMaker.UITexFile"), sheet);
            Helpers.Call(file, "AppendString", "", 64);
            Assert.Equal(2 + 64, Helpers.Get<int>(file, "nUITexSize"));
        }
    }
}
