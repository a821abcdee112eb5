using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using MakerForm = global::UITexMaker.UITexMaker;

namespace UITexMaker.Tests
{
    public class StartTests
    {
        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void MainOpensTheWindowWithGridCanvasButtonsAndExportBoxes()
        {
            Form shown = null;
            List<Control> controls = null;
            int columns = 0;
            Thread ui = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    if (Application.OpenForms.Count == 0 || !Application.OpenForms[0].Visible) return;
                    timer.Stop();
                    shown = Application.OpenForms[0];
                    controls = All(shown).ToList();
                    columns = controls.OfType<DataGridView>().Single().Columns.Count;
                    shown.Close();
                };
                timer.Start();
                Helpers.Call(typeof(MakerForm).Assembly.GetType("UITexMaker.Program"), "Main");
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));

            Assert.IsType<MakerForm>(shown);
            Assert.Equal(9, columns);
            Assert.Contains(controls, c => c.Name == "panelCanvas");
            Assert.Equal(new[] { "关闭工程", "导入 UITex", "导入 Tga", "另存为 ...", "保存文档" },
                controls.OfType<Button>().OrderBy(b => b.Left).Select(b => b.Text));
            Assert.Equal(3, controls.OfType<CheckBox>().Count(c => c.Enabled && c.Checked && c.Name.StartsWith("checkBoxExport")));
        }
    }
}
