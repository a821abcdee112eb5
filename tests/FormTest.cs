using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MakerForm = global::UITexMaker.UITexMaker;

namespace UITexMaker.Tests
{
    /// <summary>
    /// A shown main window, with its dialogs answered and a folder of its own for files.
    /// </summary>
    public abstract class FormTest : IDisposable
    {
        protected readonly MakerForm Form = new MakerForm();
        protected readonly DialogAnswers Answers = new DialogAnswers();
        protected readonly string Folder = Helpers.TempFolder();

        protected FormTest()
        {
            Form.Show();
            Application.DoEvents();
        }

        protected DataGridView Grid { get { return Helpers.Get<DataGridView>(Form, "dataGridViewImageList"); } }

        protected Panel Canvas { get { return Helpers.Get<Panel>(Form, "panelCanvas"); } }

        protected string Status { get { return Helpers.Get<ToolStripStatusLabel>(Form, "toolStripStatusLabelCommonInfo").Text; } }

        protected void Import(params string[] files)
        {
            Helpers.Call(Form, "ImportTgaFilesToCanvas", new object[] { files });
        }

        protected void Click(string button)
        {
            Helpers.Get<Button>(Form, button).PerformClick();
            Application.DoEvents();
        }

        protected FlickFreeLayer Layer(int row)
        {
            return (FlickFreeLayer)Grid.Rows[row].Tag;
        }

        protected string Cell(int row, string column)
        {
            return Grid.Rows[row].Cells[column].Value.ToString();
        }

        protected string[] Row(int row, params string[] columns)
        {
            return columns.Select(c => Cell(row, c)).ToArray();
        }

        /// <summary>
        /// Types a value into a cell through the grid's editing control.
        /// </summary>
        protected void Edit(int row, string column, string text)
        {
            Grid.CurrentCell = Grid.Rows[row].Cells[column];
            Grid.BeginEdit(true);
            Grid.EditingControl.Text = text;
            Grid.EndEdit();
        }

        /// <summary>
        /// Imports a.tga (40×30) and b.tga (20×10), then puts both in group 5 with G.Index in
        /// reverse row order and a delay on b only.
        /// </summary>
        protected void ImportGroupedPair()
        {
            Import(Helpers.MakeTga(Folder, "a.tga", 40, 30, 32, 1), Helpers.MakeTga(Folder, "b.tga", 20, 10, 32, 2));
            Edit(0, "ColumnGroup", "5");
            Edit(0, "ColumnGroupIndex", "2");
            Edit(1, "ColumnGroup", "5");
            Edit(1, "ColumnGroupIndex", "1");
            Edit(1, "ColumnGroupDelay", "7");
        }

        public void Dispose()
        {
            Answers.Dispose();
            Form.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
