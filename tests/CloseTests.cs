/*
 * Tests the confirmation shown by the clear-workspace button. Cancel keeps the grid row and the
 * canvas layer, and No clears both. Yes with a chosen Save As name writes the .UITex and its
 * companion .tga, then clears.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UITexMaker.Tests
{
    public class CloseTests : FormTest
    {
        [Fact]
        public void CloseAsksToSaveCancelKeepsNoClearsYesSavesAsThenClears()
        {
            string a = Helpers.MakeTga(Folder, "a.tga", 4, 4, 32, 1);
            Import(a);

            Answers.MessageAnswer = DialogResult.Cancel;
            Click("buttonClearWorkSpace");
            Assert.Equal(1, Grid.Rows.Count);
            Assert.Equal(1, Canvas.Controls.Count);

            // Yes, then Cancel in the Save As dialog, neither writes the open sheet nor clears.
            string open = Path.Combine(Folder, "open.UITex");
            Helpers.Get<ToolStripStatusLabel>(Form, "toolStripStatusLabelFilename").Text = open;
            Answers.MessageAnswer = DialogResult.Yes;
            Click("buttonClearWorkSpace");
            Assert.Equal(1, Grid.Rows.Count);
            Assert.False(File.Exists(open));

            Answers.MessageAnswer = DialogResult.No;
            Click("buttonClearWorkSpace");
            Assert.Equal(0, Grid.Rows.Count);
            Assert.Equal(0, Canvas.Controls.Count);

            Import(a);
            Answers.MessageAnswer = DialogResult.Yes;
            Answers.SaveFileName = Path.Combine(Folder, "kept.UITex");
            Click("buttonClearWorkSpace");
            Assert.Equal(0, Grid.Rows.Count);
            Assert.Equal(0, Canvas.Controls.Count);
            Assert.True(File.Exists(Path.Combine(Folder, "kept.UITex")));
            Assert.True(File.Exists(Path.Combine(Folder, "kept.tga")));
            // Each of the four clicks showed exactly one confirmation, and all of them start with
            // the same text.
            Assert.Equal(4, Answers.Messages.Count);
            Assert.All(Answers.Messages, m => Assert.StartsWith("此操作将清除所有正在处理的工作", m));
        }
    }
}
