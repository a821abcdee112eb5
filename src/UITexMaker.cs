/*
 * A single form that lays out frame images on a canvas and writes them as a UITex binary plus a
 * combined TGA and a tab-separated text file, or reads such a set back. Each grid row is one
 * frame, and its Tag holds the FlickFreeLayer control that shows that frame on panelCanvas, so the
 * handlers and the exporters reach a layer through its row. Import and export go through
 * UITexFile: header placeholders are appended first, then frame records and group lists, and
 * finally the header is patched at fixed offsets. Import reads the same offsets in the same order.
 * The text of the file name status label doubles as the current UITex path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FreeImageAPI;

namespace UITexMaker
{
    /// <summary>
    /// Class : UITexMaker
    /// </summary>
    public class UITexMaker : Form
    {
        private IContainer components;
        private Panel panelCanvas;
        private GroupBox groupBoxCanvas;
        private GroupBox groupBoxImageList;
        private DataGridView dataGridViewImageList;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabelCommonInfo;
        private GroupBox groupBoxCommandZone;
        private Button buttonExportUITex;
        private Button buttonImportUITex;
        private ToolStripStatusLabel toolStripStatusLabel1;
        /// <summary>
        /// Its Text is the current UITex path; when it is empty, a plain save asks for a path
        /// first, and ClearWorkspace empties it again.
        /// </summary>
        private ToolStripStatusLabel toolStripStatusLabelFilename;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private Button buttonClearWorkSpace;
        private Button buttonImportTga;
        private Button buttonExportUITexAs;
        private GroupBox groupBoxOptional;
        private CheckBox checkBoxExportUITex;
        private CheckBox checkBoxExportTga;
        private CheckBox checkBoxExportTxt;
        private CheckBox checkBoxUnused;
        /// <summary>
        /// Export and the text writer read cells by these column names and call ToString on each
        /// value, so every cell must hold a non-null value; X, Y, Width and Height are read-only
        /// copies of the layer's position and size.
        /// </summary>
        private DataGridViewTextBoxColumn ColumnFrame;
        private DataGridViewTextBoxColumn ColumnGroup;
        private DataGridViewTextBoxColumn ColumnGroupIndex;
        private DataGridViewTextBoxColumn ColumnGroupDelay;
        private DataGridViewTextBoxColumn ColumnX;
        private DataGridViewTextBoxColumn ColumnY;
        private DataGridViewTextBoxColumn ColumnWidth;
        private DataGridViewTextBoxColumn ColumnHeight;
        private DataGridViewTextBoxColumn ColumnName;

        /// <summary>
        /// The layer under the mouse pointer: FlickFreeLayer_MouseEnter sets it, and MouseLeave and
        /// ClearWorkspace reset it to null.
        /// </summary>
        private FlickFreeLayer ffLayerHovering;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panelCanvas = new System.Windows.Forms.Panel();
            this.groupBoxCanvas = new System.Windows.Forms.GroupBox();
            this.groupBoxImageList = new System.Windows.Forms.GroupBox();
            this.dataGridViewImageList = new System.Windows.Forms.DataGridView();
            this.ColumnFrame = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnGroupIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnGroupDelay = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnX = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnY = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnWidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnHeight = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelFilename = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelCommonInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.groupBoxCommandZone = new System.Windows.Forms.GroupBox();
            this.buttonImportTga = new System.Windows.Forms.Button();
            this.buttonExportUITexAs = new System.Windows.Forms.Button();
            this.buttonClearWorkSpace = new System.Windows.Forms.Button();
            this.buttonImportUITex = new System.Windows.Forms.Button();
            this.buttonExportUITex = new System.Windows.Forms.Button();
            this.groupBoxOptional = new System.Windows.Forms.GroupBox();
            this.checkBoxUnused = new System.Windows.Forms.CheckBox();
            this.checkBoxExportUITex = new System.Windows.Forms.CheckBox();
            this.checkBoxExportTga = new System.Windows.Forms.CheckBox();
            this.checkBoxExportTxt = new System.Windows.Forms.CheckBox();
            this.groupBoxCanvas.SuspendLayout();
            this.groupBoxImageList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewImageList)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.groupBoxCommandZone.SuspendLayout();
            this.groupBoxOptional.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelCanvas
            // 
            this.panelCanvas.AllowDrop = true;
            this.panelCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCanvas.Location = new System.Drawing.Point(3, 17);
            this.panelCanvas.Name = "panelCanvas";
            this.panelCanvas.Size = new System.Drawing.Size(512, 512);
            this.panelCanvas.TabIndex = 1;
            this.panelCanvas.DragDrop += new System.Windows.Forms.DragEventHandler(this.panelCanvas_DragDrop);
            this.panelCanvas.DragEnter += new System.Windows.Forms.DragEventHandler(this.panelCanvas_DragEnter);
            // 
            // groupBoxCanvas
            // 
            this.groupBoxCanvas.Controls.Add(this.panelCanvas);
            this.groupBoxCanvas.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBoxCanvas.ForeColor = System.Drawing.Color.Blue;
            this.groupBoxCanvas.Location = new System.Drawing.Point(488, 12);
            this.groupBoxCanvas.Name = "groupBoxCanvas";
            this.groupBoxCanvas.Size = new System.Drawing.Size(518, 532);
            this.groupBoxCanvas.TabIndex = 2;
            this.groupBoxCanvas.TabStop = false;
            this.groupBoxCanvas.Text = "图片拼接区域（可直接将 32b 带Alpha通道的 TGA 图片文件拖动到此区域进行添加）";
            // 
            // groupBoxImageList
            // 
            this.groupBoxImageList.Controls.Add(this.dataGridViewImageList);
            this.groupBoxImageList.Location = new System.Drawing.Point(12, 12);
            this.groupBoxImageList.Name = "groupBoxImageList";
            this.groupBoxImageList.Size = new System.Drawing.Size(470, 532);
            this.groupBoxImageList.TabIndex = 3;
            this.groupBoxImageList.TabStop = false;
            this.groupBoxImageList.Text = "图片资源列表";
            // 
            // dataGridViewImageList
            // 
            this.dataGridViewImageList.AllowUserToAddRows = false;
            this.dataGridViewImageList.AllowUserToDeleteRows = false;
            this.dataGridViewImageList.AllowUserToResizeColumns = false;
            this.dataGridViewImageList.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewImageList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewImageList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewImageList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnFrame,
            this.ColumnGroup,
            this.ColumnGroupIndex,
            this.ColumnGroupDelay,
            this.ColumnX,
            this.ColumnY,
            this.ColumnWidth,
            this.ColumnHeight,
            this.ColumnName});
            this.dataGridViewImageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewImageList.Location = new System.Drawing.Point(3, 17);
            this.dataGridViewImageList.MultiSelect = false;
            this.dataGridViewImageList.Name = "dataGridViewImageList";
            this.dataGridViewImageList.RowHeadersVisible = false;
            this.dataGridViewImageList.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridViewImageList.RowTemplate.Height = 23;
            this.dataGridViewImageList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridViewImageList.Size = new System.Drawing.Size(464, 512);
            this.dataGridViewImageList.TabIndex = 1;
            this.dataGridViewImageList.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewImageList_CellMouseEnter);
            this.dataGridViewImageList.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewImageList_CellMouseLeave);
            this.dataGridViewImageList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewImageList_CellValueChanged);
            this.dataGridViewImageList.SelectionChanged += new System.EventHandler(this.dataGridViewImageList_SelectionChanged);
            this.dataGridViewImageList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridViewImageList_KeyDown);
            // 
            // ColumnFrame
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ColumnFrame.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnFrame.Frozen = true;
            this.ColumnFrame.HeaderText = "Frame";
            this.ColumnFrame.Name = "ColumnFrame";
            this.ColumnFrame.ReadOnly = true;
            this.ColumnFrame.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnFrame.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnFrame.ToolTipText = "帧序号";
            this.ColumnFrame.Width = 42;
            // 
            // ColumnGroup
            // 
            this.ColumnGroup.Frozen = true;
            this.ColumnGroup.HeaderText = "Group";
            this.ColumnGroup.Name = "ColumnGroup";
            this.ColumnGroup.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnGroup.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnGroup.ToolTipText = "分组号，同一组的手动填写同一值";
            this.ColumnGroup.Width = 40;
            // 
            // ColumnGroupIndex
            // 
            this.ColumnGroupIndex.Frozen = true;
            this.ColumnGroupIndex.HeaderText = "G.Index";
            this.ColumnGroupIndex.Name = "ColumnGroupIndex";
            this.ColumnGroupIndex.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnGroupIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnGroupIndex.ToolTipText = "同组内顺序序号";
            this.ColumnGroupIndex.Width = 50;
            // 
            // ColumnGroupDelay
            // 
            this.ColumnGroupDelay.Frozen = true;
            this.ColumnGroupDelay.HeaderText = "Delay";
            this.ColumnGroupDelay.Name = "ColumnGroupDelay";
            this.ColumnGroupDelay.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnGroupDelay.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnGroupDelay.ToolTipText = "组内延迟时间";
            this.ColumnGroupDelay.Width = 40;
            // 
            // ColumnX
            // 
            this.ColumnX.Frozen = true;
            this.ColumnX.HeaderText = "X";
            this.ColumnX.Name = "ColumnX";
            this.ColumnX.ReadOnly = true;
            this.ColumnX.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnX.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnX.Width = 35;
            // 
            // ColumnY
            // 
            this.ColumnY.Frozen = true;
            this.ColumnY.HeaderText = "Y";
            this.ColumnY.Name = "ColumnY";
            this.ColumnY.ReadOnly = true;
            this.ColumnY.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnY.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnY.Width = 35;
            // 
            // ColumnWidth
            // 
            this.ColumnWidth.Frozen = true;
            this.ColumnWidth.HeaderText = "Width";
            this.ColumnWidth.Name = "ColumnWidth";
            this.ColumnWidth.ReadOnly = true;
            this.ColumnWidth.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnWidth.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnWidth.Width = 42;
            // 
            // ColumnHeight
            // 
            this.ColumnHeight.Frozen = true;
            this.ColumnHeight.HeaderText = "Heigth";
            this.ColumnHeight.Name = "ColumnHeight";
            this.ColumnHeight.ReadOnly = true;
            this.ColumnHeight.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnHeight.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnHeight.Width = 45;
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Name";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnName.Width = 200;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabelFilename,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabelCommonInfo});
            this.statusStrip.Location = new System.Drawing.Point(0, 602);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1018, 26);
            this.statusStrip.TabIndex = 4;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(56, 21);
            this.toolStripStatusLabel1.Text = "文件名：";
            // 
            // toolStripStatusLabelFilename
            // 
            this.toolStripStatusLabelFilename.AutoSize = false;
            this.toolStripStatusLabelFilename.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabelFilename.Name = "toolStripStatusLabelFilename";
            this.toolStripStatusLabelFilename.Size = new System.Drawing.Size(700, 21);
            this.toolStripStatusLabelFilename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(56, 21);
            this.toolStripStatusLabel2.Text = "图片名：";
            this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabelCommonInfo
            // 
            this.toolStripStatusLabelCommonInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabelCommonInfo.Name = "toolStripStatusLabelCommonInfo";
            this.toolStripStatusLabelCommonInfo.Size = new System.Drawing.Size(4, 21);
            this.toolStripStatusLabelCommonInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBoxCommandZone
            // 
            this.groupBoxCommandZone.Controls.Add(this.buttonImportTga);
            this.groupBoxCommandZone.Controls.Add(this.buttonExportUITexAs);
            this.groupBoxCommandZone.Controls.Add(this.buttonClearWorkSpace);
            this.groupBoxCommandZone.Controls.Add(this.buttonImportUITex);
            this.groupBoxCommandZone.Controls.Add(this.buttonExportUITex);
            this.groupBoxCommandZone.Location = new System.Drawing.Point(12, 550);
            this.groupBoxCommandZone.Name = "groupBoxCommandZone";
            this.groupBoxCommandZone.Size = new System.Drawing.Size(470, 49);
            this.groupBoxCommandZone.TabIndex = 5;
            this.groupBoxCommandZone.TabStop = false;
            this.groupBoxCommandZone.Text = "控制功能";
            // 
            // buttonImportTga
            // 
            this.buttonImportTga.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(220)))), ((int)(((byte)(255)))));
            this.buttonImportTga.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonImportTga.Location = new System.Drawing.Point(227, 20);
            this.buttonImportTga.Name = "buttonImportTga";
            this.buttonImportTga.Size = new System.Drawing.Size(75, 23);
            this.buttonImportTga.TabIndex = 4;
            this.buttonImportTga.Text = "导入 Tga";
            this.buttonImportTga.UseVisualStyleBackColor = false;
            this.buttonImportTga.Click += new System.EventHandler(this.buttonImportTga_Click);
            // 
            // buttonExportUITexAs
            // 
            this.buttonExportUITexAs.BackColor = System.Drawing.Color.White;
            this.buttonExportUITexAs.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonExportUITexAs.Location = new System.Drawing.Point(308, 20);
            this.buttonExportUITexAs.Name = "buttonExportUITexAs";
            this.buttonExportUITexAs.Size = new System.Drawing.Size(75, 23);
            this.buttonExportUITexAs.TabIndex = 3;
            this.buttonExportUITexAs.Text = "另存为 ...";
            this.buttonExportUITexAs.UseVisualStyleBackColor = false;
            this.buttonExportUITexAs.Click += new System.EventHandler(this.buttonExportUITexAs_Click);
            // 
            // buttonClearWorkSpace
            // 
            this.buttonClearWorkSpace.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.buttonClearWorkSpace.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonClearWorkSpace.Location = new System.Drawing.Point(6, 20);
            this.buttonClearWorkSpace.Name = "buttonClearWorkSpace";
            this.buttonClearWorkSpace.Size = new System.Drawing.Size(75, 23);
            this.buttonClearWorkSpace.TabIndex = 2;
            this.buttonClearWorkSpace.Text = "关闭工程";
            this.buttonClearWorkSpace.UseVisualStyleBackColor = false;
            this.buttonClearWorkSpace.Click += new System.EventHandler(this.buttonClearWorkSpace_Click);
            // 
            // buttonImportUITex
            // 
            this.buttonImportUITex.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(255)))));
            this.buttonImportUITex.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonImportUITex.Location = new System.Drawing.Point(146, 20);
            this.buttonImportUITex.Name = "buttonImportUITex";
            this.buttonImportUITex.Size = new System.Drawing.Size(75, 23);
            this.buttonImportUITex.TabIndex = 1;
            this.buttonImportUITex.Text = "导入 UITex";
            this.buttonImportUITex.UseVisualStyleBackColor = false;
            this.buttonImportUITex.Click += new System.EventHandler(this.buttonImportUITex_Click);
            // 
            // buttonExportUITex
            // 
            this.buttonExportUITex.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(255)))), ((int)(((byte)(220)))));
            this.buttonExportUITex.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonExportUITex.Location = new System.Drawing.Point(389, 20);
            this.buttonExportUITex.Name = "buttonExportUITex";
            this.buttonExportUITex.Size = new System.Drawing.Size(75, 23);
            this.buttonExportUITex.TabIndex = 0;
            this.buttonExportUITex.Text = "保存文档";
            this.buttonExportUITex.UseVisualStyleBackColor = false;
            this.buttonExportUITex.Click += new System.EventHandler(this.buttonExportUITex_Click);
            // 
            // groupBoxOptional
            // 
            this.groupBoxOptional.Controls.Add(this.checkBoxUnused);
            this.groupBoxOptional.Controls.Add(this.checkBoxExportUITex);
            this.groupBoxOptional.Controls.Add(this.checkBoxExportTga);
            this.groupBoxOptional.Controls.Add(this.checkBoxExportTxt);
            this.groupBoxOptional.Location = new System.Drawing.Point(488, 550);
            this.groupBoxOptional.Name = "groupBoxOptional";
            this.groupBoxOptional.Size = new System.Drawing.Size(518, 49);
            this.groupBoxOptional.TabIndex = 6;
            this.groupBoxOptional.TabStop = false;
            this.groupBoxOptional.Text = "其他选项";
            // 
            // checkBoxUnused
            // 
            this.checkBoxUnused.AutoSize = true;
            this.checkBoxUnused.Checked = true;
            this.checkBoxUnused.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUnused.Enabled = false;
            this.checkBoxUnused.Location = new System.Drawing.Point(428, 24);
            this.checkBoxUnused.Name = "checkBoxUnused";
            this.checkBoxUnused.Size = new System.Drawing.Size(84, 16);
            this.checkBoxUnused.TabIndex = 3;
            this.checkBoxUnused.Text = "？？？？？";
            this.checkBoxUnused.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportUITex
            // 
            this.checkBoxExportUITex.AutoSize = true;
            this.checkBoxExportUITex.Checked = true;
            this.checkBoxExportUITex.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportUITex.Location = new System.Drawing.Point(90, 24);
            this.checkBoxExportUITex.Name = "checkBoxExportUITex";
            this.checkBoxExportUITex.Size = new System.Drawing.Size(78, 16);
            this.checkBoxExportUITex.TabIndex = 2;
            this.checkBoxExportUITex.Text = "导出UITex";
            this.checkBoxExportUITex.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportTga
            // 
            this.checkBoxExportTga.AutoSize = true;
            this.checkBoxExportTga.Checked = true;
            this.checkBoxExportTga.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportTga.Location = new System.Drawing.Point(174, 24);
            this.checkBoxExportTga.Name = "checkBoxExportTga";
            this.checkBoxExportTga.Size = new System.Drawing.Size(66, 16);
            this.checkBoxExportTga.TabIndex = 1;
            this.checkBoxExportTga.Text = "导出Tga";
            this.checkBoxExportTga.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportTxt
            // 
            this.checkBoxExportTxt.AutoSize = true;
            this.checkBoxExportTxt.Checked = true;
            this.checkBoxExportTxt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportTxt.Location = new System.Drawing.Point(6, 24);
            this.checkBoxExportTxt.Name = "checkBoxExportTxt";
            this.checkBoxExportTxt.Size = new System.Drawing.Size(78, 16);
            this.checkBoxExportTxt.TabIndex = 0;
            this.checkBoxExportTxt.Text = "导出UITxt";
            this.checkBoxExportTxt.UseVisualStyleBackColor = true;
            // 
            // UITexMaker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1018, 628);
            this.Controls.Add(this.groupBoxOptional);
            this.Controls.Add(this.groupBoxCommandZone);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.groupBoxImageList);
            this.Controls.Add(this.groupBoxCanvas);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UITexMaker";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UITexMaker  1.0.0 （制作JX3游戏UI和插件所使用的图像文件：UITex、Tga）   工具：ToolAuthor [QQ: 10000000] | UITex分析：FormatAnalyst | Special thanks to -FreeImage-";
            this.Load += new System.EventHandler(this.UITexMaker_Load);
            this.groupBoxCanvas.ResumeLayout(false);
            this.groupBoxImageList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewImageList)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.groupBoxCommandZone.ResumeLayout(false);
            this.groupBoxOptional.ResumeLayout(false);
            this.groupBoxOptional.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public UITexMaker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口前部加载时的处理
        /// </summary>
        private void UITexMaker_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 导入Tga文件
        /// </summary>
        private void buttonImportTga_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlgSelectFile = new OpenFileDialog();
            dlgSelectFile.AddExtension = true;
            dlgSelectFile.DefaultExt = ".tga";
            dlgSelectFile.Filter = "32b Targa files (*.tga)|*.tga";
            dlgSelectFile.Title = "请选则打开的 Tga 文件名，可多选";
            dlgSelectFile.CheckFileExists = true;
            dlgSelectFile.CheckPathExists = true;
            dlgSelectFile.Multiselect = true;
            if (dlgSelectFile.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // ImportTgaFilesToCanvas checks each chosen path itself, so files that are not 32-bit
            // TGA, or that are already on the canvas, are rejected there with a message.
            String[] tszFilesName = dlgSelectFile.FileNames;
            ImportTgaFilesToCanvas(tszFilesName);
        }

        #region 拖拽进 Tga 文件处理

        private void panelCanvas_DragDrop(object sender, DragEventArgs e)
        {
            // DragEnter admits only file drops, so this cast gets the dropped paths; a dropped
            // folder fails the File.Exists check in ImportTgaFilesToCanvas.
            String[] tszFilesName = (String[])e.Data.GetData(DataFormats.FileDrop, false);
            ImportTgaFilesToCanvas(tszFilesName);
        }

        private void panelCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // Any file drop is accepted at this stage, whatever its type; the actual filtering
            // happens on drop.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        #endregion

        #region 图片列表 事件处理

        private void dataGridViewImageList_SelectionChanged(object sender, EventArgs e)
        {
        }

        private void dataGridViewImageList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (dataGridViewImageList.SelectedCells.Count > 0)
                {
                    DataGridViewCell dgvCell = dataGridViewImageList.SelectedCells[0];
                    // Only the three hand-edited group columns can be cleared, and they get empty
                    // text rather than null because export calls ToString on every cell.
                    if (dgvCell.OwningColumn.Name == "ColumnGroup" || dgvCell.OwningColumn.Name == "ColumnGroupIndex" || dgvCell.OwningColumn.Name == "ColumnGroupDelay")
                    {
                        dgvCell.Value = "";
                    }
                }
            }
        }

        private void dataGridViewImageList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex < 0 || e.RowIndex < 0) return;
            DataGridViewCell dgvCell = dataGridViewImageList[e.ColumnIndex, e.RowIndex];
            // A cell whose value becomes null is reset to empty text so later ToString calls do
            // not fail; the reset raises this event again, but the value is no longer null, so it
            // stops after one round.
            if (dgvCell.Value == null)
            {
                dgvCell.Value = "";
            }
        }

        private void dataGridViewImageList_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index means the header row, which has no layer Tag.
            if (e.RowIndex < 0) return;
            DataGridViewRow dgvrow = dataGridViewImageList.Rows[e.RowIndex];
            FlickFreeLayer ffLayer = dgvrow.Tag as FlickFreeLayer;
            // Marks the layer as pointed at from the list, and the leave handler below clears the
            // mark again.
            ffLayer.MouseFocusedInList = true;
            toolStripStatusLabelCommonInfo.Text = Path.GetFileName(ffLayer.ImageFilename);
        }

        private void dataGridViewImageList_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            DataGridViewRow dgvrow = dataGridViewImageList.Rows[e.RowIndex];
            FlickFreeLayer ffLayer = dgvrow.Tag as FlickFreeLayer;
            ffLayer.MouseFocusedInList = false;
            toolStripStatusLabelCommonInfo.Text = "";
        }

        #endregion

        #region 自由浮动图层事件处理

        private void FlickFreeLayer_MouseDown(object sender, MouseEventArgs e) {}

        private void FlickFreeLayer_MouseMove(object sender, MouseEventArgs e) {}

        private void FlickFreeLayer_MouseUp(object sender, MouseEventArgs e)
        {
            // After a layer is released, the read-only X and Y cells of every row are refreshed
            // from each layer's current Location, so the export sees the position where the layer
            // was dropped.
            UpdateAllImageLocationInList();
        }

        private void FlickFreeLayer_MouseEnter(object sender, EventArgs e)
        {
            FlickFreeLayer ffLayer = sender as FlickFreeLayer;
            ffLayerHovering = ffLayer;

            // 图像列表中对应的图像选择状态
            foreach (DataGridViewRow dgvrow in dataGridViewImageList.Rows)
            {
                FlickFreeLayer ffTag = dgvrow.Tag as FlickFreeLayer;
                // The row whose Tag is this layer gets its first cell selected, and the search
                // stops at the first match.
                if (ffTag.Equals(ffLayer))
                {
                    dataGridViewImageList.ClearSelection();
                    dgvrow.Cells[0].Selected = true;
                    break;
                }
            }
            toolStripStatusLabelCommonInfo.Text = Path.GetFileName(ffLayer.ImageFilename);
        }

        private void FlickFreeLayer_MouseLeave(object sender, EventArgs e)
        {
            ffLayerHovering = null;

            // 清除图像列表中对应的图像选择状态
            dataGridViewImageList.ClearSelection();
            toolStripStatusLabelCommonInfo.Text = "";
        }

        #endregion

        /// <summary>
        /// 另存为 UITex 文件
        /// </summary>
        private void buttonExportUITexAs_Click(object sender, EventArgs e)
        {
            // true always opens the save dialog, even when a path is already known.
            ExportUITexFile(true);
        }

        /// <summary>
        /// 保存为 UITex 文件
        /// </summary>
        private void buttonExportUITex_Click(object sender, EventArgs e)
        {
            // false reuses the path in the status label and asks only when there is none.
            ExportUITexFile(false);
        }

        /// <summary>
        /// 清空工作区
        /// </summary>
        private void buttonClearWorkSpace_Click(object sender, EventArgs e)
        {
            ClearWorkspace();
        }

        /// <summary>
        /// 导入 UITex 文件
        /// </summary>
        private void buttonImportUITex_Click(object sender, EventArgs e)
        {
            // The workspace is cleared before the file dialog opens, so cancelling the dialog
            // afterwards still leaves an empty workspace.
            if (!ClearWorkspace())
            {
                return;
            }
            OpenFileDialog dlgSelectFile = new OpenFileDialog();
            dlgSelectFile.AddExtension = true;
            dlgSelectFile.DefaultExt = ".UITex";
            dlgSelectFile.Filter = "UITex files (*.UITex)|*.UITex";
            dlgSelectFile.Title = "请选则导入的 UITex 文件名";
            dlgSelectFile.CheckFileExists = true;
            dlgSelectFile.CheckPathExists = true;
            if (dlgSelectFile.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            ImportUITexFile(dlgSelectFile.FileName);
        }

        #region 导出 UITex 文件相关

        /// <summary>
        /// 合并画布上的所有图像图层
        /// </summary>
        private Bitmap AdmixAllImageLayer(UITexFile uitFile)
        {
            // The canvas size comes from nMaxImageWidth and nMaxImageHeight, which ExportUITexFile
            // fills in its frame loop, so this method must run only after that loop. Layers are
            // drawn in grid row order, and a later row covers an earlier one where they overlap.
            Bitmap bmRslt = new Bitmap(uitFile.nMaxImageWidth, uitFile.nMaxImageHeight, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(bmRslt);
            foreach (DataGridViewRow dgvRow in dataGridViewImageList.Rows)
            {
                FlickFreeLayer ffLayer = dgvRow.Tag as FlickFreeLayer;
                // Frames imported with zero or negative size have no bitmap, so they are skipped
                // here.
                if (ffLayer.Size.Width <= 0 || ffLayer.Size.Height <= 0) continue;
                graphics.DrawImage(ffLayer.Bitmap, ffLayer.Location.X, ffLayer.Location.Y, ffLayer.Size.Width, ffLayer.Size.Height);
            }
            graphics.Dispose();
            return bmRslt;
        }

        /// <summary>
        /// 导出当前制作的 UITex 对应的 Tga 文件
        /// </summary>
        private void ExportUITexMixedTga(UITexFile uitFile)
        {
            Bitmap bmpUITexMixed = AdmixAllImageLayer(uitFile);
            // The combined image is written as TGA to the TGA path held by UITexFile, which is the
            // same name that the UITex header records.
            FreeImage.SaveBitmap(bmpUITexMixed, uitFile.szUITgaFilename, FREE_IMAGE_FORMAT.FIF_TARGA, FREE_IMAGE_SAVE_FLAGS.DEFAULT);
            bmpUITexMixed.Dispose();
        }

        /// <summary>
        /// 导出当前制作的 UITex 对应的配置信息文件（ShowPic.txt 格式）
        /// </summary>
        private void ExportUITexConfigText(UITexFile uitFile)
        {
            // The file is overwritten, not appended to, and is written in the system ANSI code
            // page, which is also the one the reader below uses.
            StreamWriter swrUITxt = new StreamWriter(uitFile.szUITxtFilename, false, Encoding.Default);
            swrUITxt.WriteLine("Farme\tGroup\tGroupIndex\tGroupFrameDelay\tLeft\tTop\tWidth\tHeight\tName");
            // Rows are written in grid order, and the left, top, width, height and name columns
            // sit at positions 4 to 8, which is where ImportUITexConfigTextForImageFileame reads
            // them back.
            foreach (DataGridViewRow dgvRow in dataGridViewImageList.Rows)
            {
                swrUITxt.WriteLine(
                    dgvRow.Cells["ColumnFrame"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnGroup"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnGroupIndex"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnGroupDelay"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnX"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnY"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnWidth"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnHeight"].Value.ToString() + "\t"
                    + dgvRow.Cells["ColumnName"].Value.ToString()
                    );
            }
            swrUITxt.Close();
        }
        #endregion

        #region 导入 UITex 文件相关

        /// <summary>
        /// Maps each frame rectangle to an image name from the text file, so a frame name is found
        /// only when position and size match exactly. For example, the line "0, empty, empty,
        /// empty, 10, 20, 32, 32, a.tga" (tab-separated) gives the key (10,20,32,32) with the value
        /// a.tga. Any exception, such as a missing file, a line with fewer than nine fields or a
        /// repeated rectangle, ends the reading and returns the entries collected so far.
        /// </summary>
        Dictionary<Rectangle, String> ImportUITexConfigTextForImageFileame(String szUITxtFilename)
        {
            Dictionary<Rectangle, String> dicRslt = new Dictionary<Rectangle, String>();
            try
            {
                StreamReader srdUITxt = new StreamReader(szUITxtFilename, Encoding.Default);
                String szUITxt = srdUITxt.ReadToEnd();
                // Blank lines drop out because of RemoveEmptyEntries, and the loop starts at index
                // 1 to skip the header line.
                String[] tszLine = szUITxt.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                srdUITxt.Close();
                for (int index = 1; index < tszLine.Length; index++)
                {
                    String szLine = tszLine[index];
                    String[] tszItems = szLine.Split(new char[] { '\t' });
                    // 获取指定帧的图片区域信息
                    int FrameX, FrameY;
                    int FrameWidth, FrameHeight;
                    Rectangle rctRect;
                    // Lines whose geometry fields are not integers are skipped rather than ending
                    // the read.
                    if (!Int32.TryParse(tszItems[4], out FrameX)
                        || !Int32.TryParse(tszItems[5], out FrameY)
                        || !Int32.TryParse(tszItems[6], out FrameWidth)
                        || !Int32.TryParse(tszItems[7], out FrameHeight))
                    {
                        continue;
                    }
                    rctRect = new Rectangle(FrameX, FrameY, FrameWidth, FrameHeight);
                    dicRslt.Add(rctRect, tszItems[8]);
                }
            }
            catch (Exception) {}
            return dicRslt;
        }

        #endregion

        /// <summary>
        /// 导出 UITex 文件
        /// </summary>
        /// <param name="bForceSaveAs">是否强制为另存</param>
        /// <returns>是否已保存</returns>
        private Boolean ExportUITexFile(Boolean bForceSaveAs)
        {
            // An empty grid cannot be saved, and the false result also stops ClearWorkspace.
            if (dataGridViewImageList.Rows.Count <= 0)
            {
                MessageBox.Show("还没有任何可以用来保存的图像数据。", "保存错误");
                return false;
            }
            // 检查图片路径
            if (toolStripStatusLabelFilename.Text == "" || bForceSaveAs)
            {
                SaveFileDialog dlgSaveFile = new SaveFileDialog();
                dlgSaveFile.AddExtension = true;
                dlgSaveFile.DefaultExt = ".UITex";
                dlgSaveFile.Filter = "UITex files (*.UITex)|*.UITex";
                dlgSaveFile.Title = "请选则保存的 UITex 文件名";
                if (dlgSaveFile.ShowDialog() == DialogResult.OK)
                {
                    toolStripStatusLabelFilename.Text = dlgSaveFile.FileName;
                }
                else
                {
                    return false;
                }
            }
            if (toolStripStatusLabelFilename.Text == "")
            {
                return false;
            }
            // Every header field is appended as a zero placeholder in the file's order and patched
            // later with SetInteger, because the counts, sizes and delay mode are known only after
            // all rows are read. The offsets passed to SetInteger must match where these
            // placeholders land.
            try
            {
                // 伪造一个新的 UITex 文件
                UITexFile uitMadeFile = new UITexFile(toolStripStatusLabelFilename.Text);
                // 填充文件头
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["GroupDelayMode"].nByteSize);
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["ImageWidth"].nByteSize);
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["ImageHeigth"].nByteSize);
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["FrameCount"].nByteSize);
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["GroupCount"].nByteSize);
                // Patched at the end with nUITexSize, the byte length after all appends and the
                // trim below.
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["FileSize"].nByteSize);
                // The header stores only the TGA's file name, without its folder, in a fixed-width
                // field.
                uitMadeFile.AppendString(Path.GetFileName(uitMadeFile.szUITgaFilename), uitMadeFile.dicUITexFileStruct["FileName"].nByteSize);
                uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["EndsOfHeaderSpace"].nByteSize);
                // 填充帧信息
                foreach (DataGridViewRow dgvRow in dataGridViewImageList.Rows)
                {
                    Int32 nFrameX, nFrameY, nFrameWidth, nFrameHeight;
                    nFrameX = Int32.Parse(dgvRow.Cells["ColumnX"].Value.ToString());
                    nFrameY = Int32.Parse(dgvRow.Cells["ColumnY"].Value.ToString());
                    nFrameWidth = Int32.Parse(dgvRow.Cells["ColumnWidth"].Value.ToString());
                    nFrameHeight = Int32.Parse(dgvRow.Cells["ColumnHeight"].Value.ToString());
                    uitMadeFile.AppendInteger(nFrameX, uitMadeFile.dicUITexFileStruct["FrameX"].nByteSize);
                    uitMadeFile.AppendInteger(nFrameY, uitMadeFile.dicUITexFileStruct["FrameY"].nByteSize);
                    uitMadeFile.AppendInteger(nFrameWidth, uitMadeFile.dicUITexFileStruct["FrameWidth"].nByteSize);
                    uitMadeFile.AppendInteger(nFrameHeight, uitMadeFile.dicUITexFileStruct["FrameHeight"].nByteSize);
                    // Padding is written after every frame record, and the padding after the last
                    // one is removed again after the loop, so records are separated by padding and
                    // the group section follows the last frame directly.
                    uitMadeFile.AppendInteger(0, uitMadeFile.dicUITexFileStruct["EndsOfFrameSpace"].nByteSize);
                    // Every row counts as one frame, so FrameCount equals the number of grid rows.
                    uitMadeFile.nFrameCount += 1;
                    // 取值（画布宽高）
                    if (nFrameX + nFrameWidth > uitMadeFile.nMaxImageWidth) uitMadeFile.nMaxImageWidth = nFrameX + nFrameWidth;
                    if (nFrameY + nFrameHeight > uitMadeFile.nMaxImageHeight) uitMadeFile.nMaxImageHeight = nFrameY + nFrameHeight;
                    // 读取分组信息
                    Int32 nGroup = 0;
                    String szGroup = dgvRow.Cells["ColumnGroup"].Value.ToString();
                    // A row with an empty or non-numeric Group belongs to no group and adds
                    // nothing to the group section.
                    if (Int32.TryParse(szGroup, out nGroup))
                    {
                        SortedDictionary<Int32, GroupData> tsdicGroupingInfo;
                        if (!uitMadeFile.sdicGroupData.TryGetValue(nGroup, out tsdicGroupingInfo))
                        {
                            // Each group's members are kept in a SortedDictionary keyed by G.Index
                            // with IntComparer, so they are written in the order that comparer
                            // gives.
                            uitMadeFile.sdicGroupData.Add(nGroup, new SortedDictionary<int, GroupData>(new IntComparer()));
                            tsdicGroupingInfo = uitMadeFile.sdicGroupData[nGroup];
                        }
                        Int32 nFrameIndex = Int32.Parse(dgvRow.Cells["ColumnFrame"].Value.ToString());
                        // An empty G.Index makes Parse throw, and a repeated G.Index within one
                        // group makes the Add below throw; the catch at the end reports both.
                        Int32 nGroupIndex = Int32.Parse(dgvRow.Cells["ColumnGroupIndex"].Value.ToString());
                        Int32 nDelayTime = 0;
                        String szDelayTime = dgvRow.Cells["ColumnGroupDelay"].Value.ToString();
                        // A single parseable delay on any grouped row turns on delay mode for the
                        // whole file, and then every group member writes a delay, 0 where its own
                        // cell was empty, because a failed TryParse leaves nDelayTime at 0.
                        if (Int32.TryParse(szDelayTime, out nDelayTime))
                        {
                            uitMadeFile.bGroupDelayMode = true;
                        }
                        tsdicGroupingInfo.Add(nGroupIndex, new GroupData(nFrameIndex, nDelayTime));
                    }
                }
                // 剩余预留区空间
                uitMadeFile.ModifyUITexSize(-uitMadeFile.dicUITexFileStruct["EndsOfFrameSpace"].nByteSize);
                // 分组信息
                foreach (Int32 nGroupID in uitMadeFile.sdicGroupData.Keys)
                {
                    SortedDictionary<Int32, GroupData> tmpsdicGroupData = uitMadeFile.sdicGroupData[nGroupID];
                    uitMadeFile.AppendInteger(tmpsdicGroupData.Count, uitMadeFile.dicUITexFileStruct["GroupFrameCount"].nByteSize);
                    foreach (Int32 nIndex in tmpsdicGroupData.Keys)
                    {
                        GroupData tmpGroupData = tmpsdicGroupData[nIndex];
                        uitMadeFile.AppendInteger(tmpGroupData.nFrameIndex, uitMadeFile.dicUITexFileStruct["GroupFrameIndex"].nByteSize);
                        if (uitMadeFile.bGroupDelayMode)
                        {
                            uitMadeFile.AppendInteger(tmpGroupData.nDelayTime, uitMadeFile.dicUITexFileStruct["GroupFrameDelay"].nByteSize);
                        }
                    }
                }
                // 填充文件头
                if (uitMadeFile.bGroupDelayMode) uitMadeFile.SetInteger(1, 0x02, uitMadeFile.dicUITexFileStruct["GroupDelayMode"].nByteSize);
                uitMadeFile.SetInteger(uitMadeFile.nMaxImageWidth, 0x04, uitMadeFile.dicUITexFileStruct["ImageWidth"].nByteSize);
                uitMadeFile.SetInteger(uitMadeFile.nMaxImageHeight, 0x08, uitMadeFile.dicUITexFileStruct["ImageHeigth"].nByteSize);
                uitMadeFile.SetInteger(uitMadeFile.nFrameCount, 0x0C, uitMadeFile.dicUITexFileStruct["FrameCount"].nByteSize);
                uitMadeFile.SetInteger(uitMadeFile.sdicGroupData.Count, 0x10, uitMadeFile.dicUITexFileStruct["GroupCount"].nByteSize);
                uitMadeFile.SetInteger(uitMadeFile.nUITexSize, 0x14, uitMadeFile.dicUITexFileStruct["FileSize"].nByteSize);
                // 导出主文件
                if (checkBoxExportUITex.Checked) uitMadeFile.SaveUITexFileToLocal();
                // 导出 Tga 文件
                if (checkBoxExportTga.Checked) ExportUITexMixedTga(uitMadeFile);
                // 导出配置文件
                if (checkBoxExportTxt.Checked) ExportUITexConfigText(uitMadeFile);
            }
            catch (Exception ex)
            {
                // The hint names the two group-index cases that the Parse and Add calls above
                // raise, but any other exception, such as a file write error, shows the same text;
                // returning false also stops ClearWorkspace.
                MessageBox.Show(ex.Message + "\n\n可能的出错原因：\n"
                    + "填写了分组（Group），但是没有填写相应的分组序号（G.Index）\n"
                    + "填写了分组（Group），但同分组下的不同帧使用了相同的分组序号（G.Index）", "数据组织错误（保存时）");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 导入 UITex 文件
        /// </summary>
        /// <param name="szUITexFilename">UITex 文件名</param>
        private void ImportUITexFile(String szUITexFilename)
        {
            // A path that does not exist returns without a message.
            if (!File.Exists(szUITexFilename)) return;
            try
            {
                // 读取文件
                UITexFile uitImportFile = new UITexFile(szUITexFilename);
                // The TGA path comes from UITexFile and must exist, because every frame is cut
                // from that image.
                if (!File.Exists(uitImportFile.szUITgaFilename))
                {
                    MessageBox.Show("没有与 UITex 文件配对的 Tga 文件，不能继续进行处理。\n\n" + uitImportFile.szUITgaFilename, "数据组织错误（导入时）");
                    return;
                }
                // null here means FreeImage could not read the file or the image is not 16, 24 or
                // 32 bits per pixel.
                Bitmap bmpTga = FreeImageHelper.LoadBitmapFormFreeImage(uitImportFile.szUITgaFilename);
                if (bmpTga == null)
                {
                    MessageBox.Show("图像数据加载失败。\n\n" + uitImportFile.szUITgaFilename, "错误");
                    return;
                }
                // 向内存加载文件
                if (!uitImportFile.ImportUITexFile())
                {
                    bmpTga.Dispose();
                    return;
                }
                // 分析文件头
                String szUIFlag = uitImportFile.GetStringInImportedBytes(0x00, uitImportFile.dicUITexFileStruct["FileHeader"].nByteSize);
                // The file must begin with the two characters UI.
                if (szUIFlag != "UI")
                {
                    MessageBox.Show("不是有效的 UITex 格式文件。\n\n" + uitImportFile.szUITexFilename, "数据组织错误（导入时）");
                    bmpTga.Dispose();
                    return;
                }
                // 更新消息栏
                toolStripStatusLabelFilename.Text = szUITexFilename;
                Dictionary<Int32, Dictionary<String, Int32>> dicFrameData = new Dictionary<Int32, Dictionary<String, Int32>>();
                // These are the same fixed offsets that ExportUITexFile patches.
                Int32 nGroupDelayMode = uitImportFile.GetIntegerInImportedBytes(0x02, uitImportFile.dicUITexFileStruct["GroupDelayMode"].nByteSize);
                Int32 nImageWidth = uitImportFile.GetIntegerInImportedBytes(0x04, uitImportFile.dicUITexFileStruct["ImageWidth"].nByteSize);
                Int32 nImageHeigth = uitImportFile.GetIntegerInImportedBytes(0x08, uitImportFile.dicUITexFileStruct["ImageHeigth"].nByteSize);
                Int32 nFrameCount = uitImportFile.GetIntegerInImportedBytes(0x0C, uitImportFile.dicUITexFileStruct["FrameCount"].nByteSize);
                Int32 nGroupCount = uitImportFile.GetIntegerInImportedBytes(0x10, uitImportFile.dicUITexFileStruct["GroupCount"].nByteSize);
                Int32 nFileSize = uitImportFile.GetIntegerInImportedBytes(0x14, uitImportFile.dicUITexFileStruct["FileSize"].nByteSize);
                String szFileName = uitImportFile.GetStringInImportedBytes(0x18, uitImportFile.dicUITexFileStruct["FileName"].nByteSize);
                // 分析帧信息
                Int32 nOffset = 0x5C;
                for (Int32 nCurrentFrameIndex = 0; nCurrentFrameIndex < nFrameCount; nCurrentFrameIndex++)
                {
                    Int32 nFrameX = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["FrameX"].nByteSize);
                    nOffset += uitImportFile.dicUITexFileStruct["FrameX"].nByteSize;
                    Int32 nFrameY = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["FrameY"].nByteSize);
                    nOffset += uitImportFile.dicUITexFileStruct["FrameY"].nByteSize;
                    Int32 nFrameWidth = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["FrameWidth"].nByteSize);
                    nOffset += uitImportFile.dicUITexFileStruct["FrameWidth"].nByteSize;
                    Int32 nFrameHeight = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["FrameHeight"].nByteSize);
                    nOffset += uitImportFile.dicUITexFileStruct["FrameHeight"].nByteSize;
                    nOffset += uitImportFile.dicUITexFileStruct["EndsOfFrameSpace"].nByteSize;
                    dicFrameData.Add(nCurrentFrameIndex, new Dictionary<String, Int32>());
                    dicFrameData[nCurrentFrameIndex].Add("FrameX", nFrameX);
                    dicFrameData[nCurrentFrameIndex].Add("FrameY", nFrameY);
                    dicFrameData[nCurrentFrameIndex].Add("FrameWidth", nFrameWidth);
                    dicFrameData[nCurrentFrameIndex].Add("FrameHeight", nFrameHeight);
                }
                // 分析剩余文件头
                nOffset -= uitImportFile.dicUITexFileStruct["EndsOfFrameSpace"].nByteSize;
                // 分析分组信息
                for (Int32 nCurrentGroupIndex = 0; nCurrentGroupIndex < nGroupCount; nCurrentGroupIndex++)
                {
                    Int32 nGroupFrameCount = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["GroupFrameCount"].nByteSize);
                    nOffset += uitImportFile.dicUITexFileStruct["GroupFrameCount"].nByteSize;
                    for (Int32 nGroupFrameIndex = 0; nGroupFrameIndex < nGroupFrameCount; nGroupFrameIndex++)
                    {
                        Int32 nGroupFrameIndexValue = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["GroupFrameIndex"].nByteSize);
                        nOffset += uitImportFile.dicUITexFileStruct["GroupFrameIndex"].nByteSize;
                        Int32 nGroupFrameDelay = 0;
                        // Delays are present only when the header's delay mode is 1, which matches
                        // how ExportUITexFile writes them.
                        if (nGroupDelayMode == 1)
                        {
                            nGroupFrameDelay = uitImportFile.GetIntegerInImportedBytes(nOffset, uitImportFile.dicUITexFileStruct["GroupFrameDelay"].nByteSize);
                            nOffset += uitImportFile.dicUITexFileStruct["GroupFrameDelay"].nByteSize;
                        }
                        // A group member that names a frame index beyond FrameCount, or a frame
                        // listed in two groups, throws here, before any layer exists, so the
                        // canvas stays empty and the catch shows the message.
                        dicFrameData[nGroupFrameIndexValue].Add("Group", nCurrentGroupIndex);
                        dicFrameData[nGroupFrameIndexValue].Add("GroupOrderIndex", nGroupFrameIndex);
                        dicFrameData[nGroupFrameIndexValue].Add("GroupFrameDelay", nGroupFrameDelay);
                    }
                }
                // 给每帧内容添加文件名
                Dictionary<Rectangle, String> dicImageFilename = ImportUITexConfigTextForImageFileame(uitImportFile.szUITxtFilename);
                // 生成图层
                foreach (Int32 nCurrentFrameIndex in dicFrameData.Keys)
                {
                    // 获取指定帧的图片区域信息
                    Dictionary<String, Int32> dicRect = dicFrameData[nCurrentFrameIndex];
                    Int32 FrameX = dicRect["FrameX"];
                    Int32 FrameY = dicRect["FrameY"];
                    Int32 FrameWidth = dicRect["FrameWidth"];
                    Int32 FrameHeight = dicRect["FrameHeight"];
                    // 切割图片
                    Bitmap bmpFrameImage = null;
                    // A frame with zero or negative size gets a null bitmap; AdmixAllImageLayer
                    // skips such layers when saving.
                    if (FrameWidth > 0 && FrameHeight > 0)
                    {
                        bmpFrameImage = new Bitmap(FrameWidth, FrameHeight, PixelFormat.Format32bppArgb);
                        Graphics graphics = Graphics.FromImage(bmpFrameImage);
                        // The source and destination rectangles have the same size, so the frame's
                        // pixels are copied 1:1 out of the TGA.
                        graphics.DrawImage(bmpTga, new Rectangle(0, 0, FrameWidth, FrameHeight),
                            new Rectangle(FrameX, FrameY, FrameWidth, FrameHeight), GraphicsUnit.Pixel);
                        graphics.Dispose();
                    }
                    // The layer is placed at the frame's original X and Y, so saving again without
                    // moving it reproduces the same coordinates.
                    FlickFreeLayer ffLayer = new FlickFreeLayer(panelCanvas, bmpFrameImage, new Point(FrameX, FrameY));
                    if (ffLayer == null || ffLayer.IsDisposed)
                    {
                        MessageBox.Show("图层加载失败。", "错误");
                        continue;
                    }
                    Rectangle rctRect = new Rectangle(FrameX, FrameY, FrameWidth, FrameHeight);
                    String szImageFilename = "";
                    if (dicImageFilename.TryGetValue(rctRect, out szImageFilename))
                    {
                        ffLayer.ImageFilename = szImageFilename;
                    }
                    // dicRect carries Group, GroupOrderIndex and GroupFrameDelay only for frames
                    // that some group lists; the rest get blank group cells.
                    AddImageLayerToImageList(ffLayer, dicRect);

                    // The handlers are attached only after the row whose Tag is this layer exists,
                    // which FlickFreeLayer_MouseEnter needs to find its row.
                    ffLayer.MouseDown += new MouseEventHandler(this.FlickFreeLayer_MouseDown);
                    ffLayer.MouseMove += new MouseEventHandler(this.FlickFreeLayer_MouseMove);
                    ffLayer.MouseUp += new MouseEventHandler(this.FlickFreeLayer_MouseUp);
                    ffLayer.MouseEnter += new EventHandler(this.FlickFreeLayer_MouseEnter);
                    ffLayer.MouseLeave += new EventHandler(this.FlickFreeLayer_MouseLeave);
                }
                // Every frame now owns a copied bitmap, so the whole TGA can be released.
                bmpTga.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "数据组织错误（导入时）");
                return;
            }
        }

        /// <summary>
        /// 清空工作区。[返回值 = true.表示清除了工作区; false.表示取消了清除]
        /// </summary>
        private Boolean ClearWorkspace()
        {
            // With no rows there is nothing to lose, so the workspace is cleared without asking.
            if (dataGridViewImageList.Rows.Count > 0)
            {
                // Yes saves through Save As before clearing, and Cancel leaves everything
                // untouched. So does a save that fails or is cancelled in its file dialog.
                DialogResult dlgRslt = MessageBox.Show("此操作将清除所有正在处理的工作，是否保存当前工作？", "清除提示", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (dlgRslt == DialogResult.Cancel)
                {
                    return false;
                }
                if (dlgRslt == DialogResult.Yes && !ExportUITexFile(true))
                {
                    return false;
                }
            }
            if (ffLayerHovering != null)
            {
                ffLayerHovering = null;
            }
            // The canvas and the grid are emptied together, because every row's Tag points at a
            // control on the canvas.
            panelCanvas.Controls.Clear();
            dataGridViewImageList.Rows.Clear();
            toolStripStatusLabelCommonInfo.Text = "";
            // An empty path makes the next plain save ask for a file name.
            toolStripStatusLabelFilename.Text = "";
            return true;
        }

        /// <summary>
        /// 加载 tga 文件
        /// </summary>
        /// <param name="tszFilesName">Tga文件名列表</param>
        private void ImportTgaFilesToCanvas(String[] tszFilesName)
        {
            List<String> lstFileName = new List<string>(tszFilesName);
            // Because new rows take the lowest free frame number, sorting makes the numbers follow
            // name order: dropping b.tga and a.tga onto an empty workspace gives a.tga frame 0 and
            // b.tga frame 1.
            lstFileName.Sort();
            foreach (String szFilename in lstFileName)
            {
                if (!File.Exists(szFilename))
                {
                    MessageBox.Show("指定的文件不存在。\n\n" + szFilename, "错误");
                    continue;
                }
                // 检查文件层名冲突（是否已经列入工作区）
                String szLayerName = FlickFreeLayer.FormatLayerNameByImageFilename(szFilename);
                if (panelCanvas.Controls.ContainsKey(szLayerName))
                {
                    MessageBox.Show("不能重复加载同一图片文件。(" + szLayerName + ")\n\n" + szFilename, "错误");
                    continue;
                }
                // 检查文件是否是 tga 文件
                if (FreeImage.GetFileType(szFilename, 0) != FREE_IMAGE_FORMAT.FIF_TARGA)
                {
                    MessageBox.Show("只支持 TGA 格式的图片文件。\n\n" + szFilename, "错误");
                    continue;
                }
                // 检查文件的分辨率
                FIBITMAP dib = FreeImage.Load(FREE_IMAGE_FORMAT.FIF_TARGA, szFilename, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
                uint bpp = FreeImage.GetBPP(dib);
                FreeImage.Unload(dib);
                if (bpp != 32)
                {
                    MessageBox.Show("只支持 32 位分辨率(BPP) 的 TGA 格式图片。", "错误");
                    continue;
                }
                // 载入自由浮动图层
                FlickFreeLayer ffLayer = new FlickFreeLayer(panelCanvas, szFilename);
                // A layer that reports IsDisposed is treated as one that failed to load.
                if (ffLayer == null || ffLayer.IsDisposed)
                {
                    MessageBox.Show("图层加载失败。", "错误");
                    continue;
                }
                AddImageLayerToImageList(ffLayer);

                ffLayer.MouseDown += new MouseEventHandler(this.FlickFreeLayer_MouseDown);
                ffLayer.MouseMove += new MouseEventHandler(this.FlickFreeLayer_MouseMove);
                ffLayer.MouseUp += new MouseEventHandler(this.FlickFreeLayer_MouseUp);
                ffLayer.MouseEnter += new EventHandler(this.FlickFreeLayer_MouseEnter);
                ffLayer.MouseLeave += new EventHandler(this.FlickFreeLayer_MouseLeave);
            }
        }

        /// <summary>
        /// Used for plain TGA imports, which have no group data, so their group cells start blank.
        /// </summary>
        private void AddImageLayerToImageList(FlickFreeLayer ffLayer)
        {
            AddImageLayerToImageList(ffLayer, null);
        }

        /// <summary>
        /// 向图像列表添加图层
        /// </summary>
        private void AddImageLayerToImageList(FlickFreeLayer ffLayer, Dictionary<String, Int32> dicFrameData)
        {
            // Picks the smallest frame number from 0 to 254 that no row uses yet; with rows 0, 1
            // and 3 it picks 2. If all 255 are taken, it stays 0.
            Int32 nAvailabelFrameIndex = 0;
            for (Int32 nTryIndex = 0; nTryIndex < 0xFF; nTryIndex++)
            {
                Boolean bFoundFrameIndex = true;
                foreach (DataGridViewRow dgvrow in dataGridViewImageList.Rows)
                {
                    String szFrame = dgvrow.Cells["ColumnFrame"].Value.ToString();
                    // The comparison is on text because the Frame cells hold strings.
                    if (nTryIndex.ToString() == szFrame)
                    {
                        bFoundFrameIndex = false;
                        break;
                    }
                }
                if (bFoundFrameIndex)
                {
                    nAvailabelFrameIndex = nTryIndex;
                    break;
                }
            }
            {
                String szGroup = "";
                String szGroupIndex = "";
                String szGroupFrameDelay = "";
                if (dicFrameData != null && dicFrameData.ContainsKey("Group"))
                {
                    szGroup = dicFrameData["Group"].ToString();
                    szGroupIndex = dicFrameData["GroupOrderIndex"].ToString();
                    szGroupFrameDelay = dicFrameData["GroupFrameDelay"].ToString();
                    // A delay of 0 is shown blank, and a blank delay does not set delay mode on
                    // save, so a file whose delays are all 0 is saved again without delay mode.
                    if (szGroupFrameDelay == "0") szGroupFrameDelay = "";
                }
                // 添加新行
                Int32 nNewIndex = dataGridViewImageList.Rows.Add(
                    nAvailabelFrameIndex.ToString(),
                    szGroup,
                    szGroupIndex,
                    szGroupFrameDelay,
                    ffLayer.Location.X.ToString(),
                    ffLayer.Location.Y.ToString(),
                    ffLayer.Size.Width,
                    ffLayer.Size.Height,
                    Path.GetFileName(ffLayer.ImageFilename)
                    );
                DataGridViewRow dgvrowItem = dataGridViewImageList.Rows[nNewIndex];
                // Every list and layer handler, AdmixAllImageLayer and
                // UpdateAllImageLocationInList find the layer through this Tag.
                dgvrowItem.Tag = ffLayer;
                // 更新帧序号
                ffLayer.FrameIndex = nAvailabelFrameIndex;
                // 清除图像列表的选择状态
                dataGridViewImageList.ClearSelection();

                // Rows are sorted again after each add with DataGridViewRowComparer, and that
                // order is then the draw order and the export order of frames.
                dataGridViewImageList.Sort(new DataGridViewRowComparer(SortOrder.Ascending));
            }
        }

        /// <summary>
        /// 更新图像列表中所有图层的位置
        /// </summary>
        private void UpdateAllImageLocationInList()
        {
            FlickFreeLayer ffLayer;
            foreach (DataGridViewRow dgvRow in dataGridViewImageList.Rows)
            {
                ffLayer = dgvRow.Tag as FlickFreeLayer;
                // Writing these cells raises CellValueChanged, which leaves them alone because the
                // values are not null.
                dgvRow.Cells["ColumnX"].Value = ffLayer.Location.X;
                dgvRow.Cells["ColumnY"].Value = ffLayer.Location.Y;
            }
        }
    }
}
