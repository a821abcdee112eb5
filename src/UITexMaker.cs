using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace UITexMaker
{
    /// <summary>
    /// One frame entry in an animation group: which frame to show and how long to hold it.
    /// </summary>
    struct GroupData
    {
        public int nFrameIndex, nDelayTime;
        public GroupData(int nFrameIndex, int nDelayTime)
        {
            this.nFrameIndex = nFrameIndex;
            this.nDelayTime = nDelayTime;
        }
    }

    /// <summary>
    /// A fixed-width field of the sheet file; nByteSize is the number of bytes the field takes on
    /// disk.
    /// </summary>
    class UITexField
    {
        public int nByteSize;
        public byte[] bytesValue;
        public UITexField(int size)
        {
            nByteSize = size;
            bytesValue = new byte[size];
        }
    }

    /// <summary>
    /// Builds a sheet file in a fixed 1 MiB buffer, filled from the front, with nUITexSize marking
    /// how many bytes are used; a sheet longer than that buffer cannot be written.
    /// </summary>
    class UITexFile
    {
        private byte[] bytesUITex = new byte[1048576];
        private byte[] bytesUITexImported;
        public Dictionary<string, UITexField> dicUITexFileStruct = new Dictionary<string, UITexField>();
        public string szUITexFilename, szUITgaFilename, szUITxtFilename;
        public int nUITexSize;
        public bool bGroupDelayMode;
        public int nFrameCount;
        public int nMaxImageWidth, nMaxImageHeight;
        public SortedDictionary<int, SortedDictionary<int, GroupData>> sdicGroupData = new SortedDictionary<int, SortedDictionary<int, GroupData>>(new IntComparer());
        public UITexFile(string szUITexFilename) : this(szUITexFilename, null)
        {
        }
        public UITexFile(string szUITexFilename, byte[] bytesUITexImported)
        {
            string szFolderPath = Path.GetDirectoryName(szUITexFilename);
            string szFilenameNoExt = Path.GetFileNameWithoutExtension(szUITexFilename);
            this.szUITexFilename = szUITexFilename;
            // The companion .tga and .txt files share the sheet's folder and base name, e.g.
            // "a\b.uitex" gives "a\b.tga".
            this.szUITgaFilename = Path.Combine(szFolderPath, szFilenameNoExt + ".tga");
            this.szUITxtFilename = Path.Combine(szFolderPath, szFilenameNoExt + ".txt");
            if (bytesUITexImported != null)
                this.bytesUITexImported = bytesUITexImported;
            UITexFileStructInitialize();
        }
        private void UITexFileStructInitialize()
        {
            // The header fields are declared in file order with their widths: 2+2+4+4+4+4+4+64+4
            // gives a 92-byte header.
            dicUITexFileStruct.Add("FileHeader", new UITexField(2));
            // The two-byte "UI" signature goes into the buffer at once, so nUITexSize is 2 once
            // the constructor returns.
            AppendString("UI", 2);
            dicUITexFileStruct.Add("GroupDelayMode", new UITexField(2));
            dicUITexFileStruct.Add("ImageWidth", new UITexField(4));
            dicUITexFileStruct.Add("ImageHeigth", new UITexField(4));
            dicUITexFileStruct.Add("FrameCount", new UITexField(4));
            dicUITexFileStruct.Add("GroupCount", new UITexField(4));
            dicUITexFileStruct.Add("FileSize", new UITexField(4));
            dicUITexFileStruct.Add("FileName", new UITexField(64));
            dicUITexFileStruct.Add("EndsOfHeaderSpace", new UITexField(4));
            // First Frame
            dicUITexFileStruct.Add("FrameX", new UITexField(4));
            dicUITexFileStruct.Add("FrameY", new UITexField(4));
            dicUITexFileStruct.Add("FrameWidth", new UITexField(4));
            dicUITexFileStruct.Add("FrameHeight", new UITexField(4));
            dicUITexFileStruct.Add("EndsOfFrameSpace", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameCount", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameIndex", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameDelay", new UITexField(4));
        }
        /// <summary>
        /// Import UITex file to the Memory
        /// </summary>
        public bool ImportUITexFile()
        {
            try
            {
                using (FileStream fs = new FileStream(szUITexFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // The whole file is read in a single call, so files past int range cannot be
                    // loaded.
                    bytesUITexImported = new byte[(int)fs.Length];
                    fs.Read(bytesUITexImported, 0, (int)fs.Length);
                    fs.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n\n" + szUITexFilename, "UITex文件读取错误");
            }
            return false;
        }
        /// <summary>
        /// Modify UITex Memory Index(pointer)
        /// </summary>
        /// <param name="nSizeOffset">
        /// Difference between Size Before And After Modifying UI Frame
        /// </param>
        public void ModifyUITexSize(int nSizeOffset)
        {
            // Moves the write position by the given difference; a negative value gives back bytes
            // that were written before.
            nUITexSize += nSizeOffset;
        }
        /// <summary>
        /// Add Value To UITex Memory And Modify UITex Size
        /// </summary>
        public void AppendString(string szValue, int nLength)
        {
            if (nLength <= 0)
                return;
            // Text is written in the system ANSI code page, then cut or zero-padded to nLength; an
            // empty string fills the whole field with zeros.
            byte[] bytes = Encoding.Default.GetBytes(szValue);
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nUITexSize + i] = bytes[i];
                else
                    bytesUITex[nUITexSize + i] = 0;
            }
            nUITexSize += nLength;
        }
        public void AppendInteger(int nValue, int nLength)
        {
            if (nLength <= 0)
                return;
            // BitConverter gives 4 little-endian bytes on x86, so a length of 2 keeps the low half
            // and a length over 4 pads with zeros.
            byte[] bytes = BitConverter.GetBytes(nValue);
            if (bytes.Length <= 0)
                return;
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nUITexSize + i] = bytes[i];
                else
                    bytesUITex[nUITexSize + i] = 0;
            }
            nUITexSize += nLength;
        }
        /// <summary>
        /// Set string Value, not append.
        /// </summary>
        public void SetString(string szValue, int nLocIndex, int nLength)
        {
            if (nLength <= 0)
                return;
            byte[] bytes = Encoding.Default.GetBytes(szValue);
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nLocIndex + i] = bytes[i];
                else
                    bytesUITex[nLocIndex + i] = 0;
            }
            // Writing in place only enlarges the used size when it goes past the current end; it
            // never shrinks it.
            if (nLocIndex + nLength > nUITexSize)
                nUITexSize = nLocIndex + nLength;
        }
        /// <summary>
        /// Get string from Memory of imported UITex file.
        /// Each char-array(byte[]) is readonly.
        /// Coding:Default(ANSI).
        /// </summary>
        public string GetStringInImportedBytes(int nLocIndex, int nLength)
        {
            if (nLocIndex >= bytesUITexImported.Length || (nLocIndex + nLength) > bytesUITexImported.Length)
                return null;
            byte[] bytes = new byte[nLength];
            for (int i = 0; i < nLength; i++)
                bytes[i] = bytesUITexImported[nLocIndex + i];
            return Encoding.Default.GetString(bytes);
        }
        /// <summary>
        /// Set Value to UITex Memory.
        /// </summary>
        public void SetInteger(int nValue, int nLocIndex, int nLength)
        {
            if (nLength <= 0)
                return;
            byte[] bytes = BitConverter.GetBytes(nValue);
            if (bytes.Length <= 0)
                return;
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nLocIndex + i] = bytes[i];
                else
                    bytesUITex[nLocIndex + i] = 0;
            }
            if (nLocIndex + nLength > nUITexSize)
                nUITexSize = nLocIndex + nLength;
        }
        public int GetIntegerInImportedBytes(int nLocIndex, int nLength)
        {
            if (nLocIndex >= bytesUITexImported.Length || nLocIndex + nLength > bytesUITexImported.Length)
                return -1;
            byte[] bytes = new byte[nLength];
            for (int i = 0; i < nLength; i++)
                bytes[i] = bytesUITexImported[nLocIndex + i];
            // Two-byte fields are read as signed, so values of 0x8000 and above come back
            // negative; -1 is also the failure value, so it cannot be told apart from a stored -1.
            if (nLength == sizeof(UInt16))
                return BitConverter.ToInt16(bytes, 0);
            if (nLength == sizeof(UInt32))
                return BitConverter.ToInt32(bytes, 0);
            return -1;
        }
        public void SaveUITexFileToLocal()
        {
            using (FileStream fs = new FileStream(szUITexFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Only the used part of the buffer, up to nUITexSize, is written, and any file
                // already at that path is replaced.
                fs.Write(bytesUITex, 0, nUITexSize);
                fs.Close();
            }
        }
    }

    /// <summary>
    /// A movable image layer on a canvas panel that never overlaps another layer and never goes
    /// past the panel's edges.
    /// </summary>
    public class FlickFreeLayer : Panel // Floating
    {
        private Panel panelParent;
        private string szFullImageFilename;
        private bool bMouseFocused, bMouseDragging, bDraggingLocationInvalid;
        private bool bMouseFocusedCustom1;
        private Point pointDraggingOriginalRecordLocation, pointDraggingOriginalMouseDownPosition, pointDraggingLastValidLocation;
        private bool bIsNonfileImage;

        public string ImageFilename
        {
            get
            {
                return szFullImageFilename;
            }
            set
            {
                szFullImageFilename = value;
            }
        }
        private Bitmap bmpImage;
        public Bitmap Bitmap
        {
            get
            {
                return bmpImage;
            }
        }
        public bool MouseFocusedCustom1
        {
            get
            {
                return bMouseFocusedCustom1;
            }
            set
            {
                bMouseFocusedCustom1 = value;
                this.Refresh();
            }
        }

        private int nFrameIndex;
        public int FrameIndex
        {
            get
            {
                return nFrameIndex;
            }
            set
            {
                nFrameIndex = value;
                this.Refresh();
            }
        }
        private Font fontFrameIndex = new Font("宋体", 9, FontStyle.Regular);

        /// <summary>
        /// 创建小于放置画板的非重叠图层。
        /// </summary>
        /// <param name="panelParent">放置图层的画板。注意消除未被覆盖区域的Panel。</param>
        /// <param name="bmp">放置图像的Bitmap。</param>
        /// <param name="pointLocation">应用程序上次放置时图像在图像Panel中的(被)放置坐标。</param>
        public FlickFreeLayer(Panel panelParent, Bitmap bmp, Point pointLocation)
        {
            // User painting with double buffering keeps the image and its border from flickering
            // during drags.
            base.SetStyle(ControlStyles.UserPaint, true);
            base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            base.SetStyle(ControlStyles.DoubleBuffer, true);
            this.panelParent = panelParent;
            szFullImageFilename = "";
            bmpImage = bmp;
            // An image passed in directly has no file, so initialisation skips file loading and
            // builds a random name instead.
            bIsNonfileImage = true;
            if (!FlickFreeLayerInitialize(pointLocation))
            {
                // When no free spot is found, or loading fails, the layer is disposed and is never
                // added to the panel.
                this.Dispose();
                return;
            }
            panelParent.Controls.Add(this); // me!
        }
        /// <summary>
        /// 创建小于放置画板的非重叠图层。
        /// </summary>
        /// <param name="panelParent">放置图层的画板。注意消除未被覆盖区域的Panel。</param>
        /// <param name="szImageFilename">放置图像的完整路径至文件名。</param>
        public FlickFreeLayer(Panel panelParent, string szImageFilename)
        {
            base.SetStyle(ControlStyles.UserPaint, true);
            base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            base.SetStyle(ControlStyles.DoubleBuffer, true);
            this.panelParent = panelParent;
            szFullImageFilename = szImageFilename;
            // File layers always begin their search for a free spot at the panel's top-left
            // corner.
            if (!FlickFreeLayerInitialize(Point.Empty))
            {
                this.Dispose();
                return;
            }
            panelParent.Controls.Add(this); // me!
        }
        public bool FlickFreeLayerInitialize(Point pointLocation)
        {
            if (!bIsNonfileImage)
            {
                if (!File.Exists(szFullImageFilename))
                {
                    MessageBox.Show("文件不存在。\n\n" + szFullImageFilename, "错误");
                    return false;
                }
                Name = FormatLayerNameByImageFilename(szFullImageFilename);
                bmpImage = FreeImageHelper.LoadBitmapFormFreeImage(szFullImageFilename);
                if (bmpImage == null)
                {
                    MessageBox.Show("图像数据加载失败。\n\n" + szFullImageFilename, "错误");
                    return false;
                }
            }
            else
            {
                Name = FormatLayerNameByBmpImageHash(bmpImage);
            }
            if (bmpImage != null)
                Size = bmpImage.Size;
            else
                Size = Size.Empty;
            Invalidate();
            // Size has to be set before this step, since the free-spot search tests rectangles of
            // the layer's own size.
            Point? possibleLocation = CalculateNonoverlappingLocation(pointLocation);
            if (!possibleLocation.HasValue)
            {
                MessageBox.Show("放置位置(坐标)计算失败，图像尺寸不能放进剩余空间。\n\n" + szFullImageFilename, "错误");
                return false;
            }
            Location = possibleLocation.Value;
            Paint += new PaintEventHandler(FlickFreeLayer_Paint);
            MouseDown += new MouseEventHandler(FlickFreeLayer_MouseDown);
            MouseMove += new MouseEventHandler(FlickFreeLayer_MouseMove);
            MouseUp += new MouseEventHandler(FlickFreeLayer_MouseUp);
            MouseEnter += new EventHandler(FlickFreeLayer_MouseEnter);
            MouseLeave += new EventHandler(FlickFreeLayer_MouseLeave);
            return true;
        }

        private void FlickFreeLayer_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(bmpImage, 0, 0);
            // The border is drawn one pixel inside the right and bottom edges so it stays visible;
            // Math.Max keeps a 1-pixel layer at least 1 wide.
            Size penSize = new Size(Math.Max(1, this.Width - 1), Math.Max(1, this.Height - 1));
            // The order sets which state wins: custom highlight, then blocked drag, then dragging,
            // then hover.
            if (bMouseFocusedCustom1)
                using (Pen pen = new Pen(Brushes.Magenta, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bDraggingLocationInvalid)
                using (Pen pen = new Pen(Brushes.Red, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bMouseDragging)
                using (Pen pen = new Pen(Brushes.Blue, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bMouseFocused)
                using (Pen pen = new Pen(Brushes.Green, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            Size fontSize = this.Size;
            // The frame number is drawn only on layers of at least 10×10 pixels.
            if (fontSize.Width >= 10 && this.Size.Height >= 10)
                e.Graphics.DrawString(FrameIndex.ToString(), fontFrameIndex, Brushes.Blue, new PointF(2f, 2f));
        }
        private void FlickFreeLayer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pointDraggingOriginalRecordLocation = Location;
                // Both positions are taken in panel coordinates, so their difference is the fixed
                // grab offset inside the layer.
                pointDraggingOriginalMouseDownPosition = panelParent.PointToClient(Control.MousePosition);
                pointDraggingLastValidLocation = Location;
                bMouseDragging = true;
                bDraggingLocationInvalid = false;
                // Bringing the layer to the front keeps it above the others while it crosses them.
                BringToFront();
                Refresh();
            }
        }
        private void FlickFreeLayer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!bMouseDragging)
                return;
            Point pointAbsoluteMoving = panelParent.PointToClient(Control.MousePosition);
            // The grab offset is removed from the mouse position, then the result is clamped into
            // the panel, e.g. a 100-wide panel and a 30-wide layer limit X to 0..70.
            Point pointActuallyMoving = new Point(Math.Min(panelParent.Size.Width - Size.Width, Math.Max(0, pointAbsoluteMoving.X - (pointDraggingOriginalMouseDownPosition.X - pointDraggingOriginalRecordLocation.X))),
                Math.Min(panelParent.Size.Height - Size.Height, Math.Max(0, pointAbsoluteMoving.Y - (pointDraggingOriginalMouseDownPosition.Y - pointDraggingOriginalRecordLocation.Y))));
            Rectangle rectDraggingScope = new Rectangle(pointActuallyMoving, Size);
            if (CheckRectangleOutOfPanelParent(rectDraggingScope))
                return;
            if (CheckRectangleIntersectionWithAnyLayer(rectDraggingScope))
            {
                if (!bDraggingLocationInvalid)
                {
                    bDraggingLocationInvalid = true;
                    Refresh();
                }
            }
            else
            {
                if (bDraggingLocationInvalid)
                {
                    bDraggingLocationInvalid = false;
                    Refresh();
                }
                pointDraggingLastValidLocation = pointActuallyMoving;
            }
            // The layer follows the mouse even onto an overlap, showing a red border; only free
            // spots are stored for fallback.
            Location = pointActuallyMoving;
        }
        private void FlickFreeLayer_MouseUp(object sender, MouseEventArgs e)
        {
            bMouseDragging = false;
            if (bDraggingLocationInvalid)
                Location = pointDraggingLastValidLocation;
            bDraggingLocationInvalid = false;
            Refresh();
        }
        private void FlickFreeLayer_MouseEnter(object sender, EventArgs e)
        {
            bMouseFocused = true;
            Refresh();
        }
        private void FlickFreeLayer_MouseLeave(object sender, EventArgs e)
        {
            bMouseFocused = false;
            Refresh();
        }

        #region [Static Function]
        public static string FormatLayerNameByImageFilename(string szFilename)
        {
            szFilename = Path.GetFileName(szFilename);
            return "ffLayer_" + szFilename;
        }
        public static string FormatLayerNameByBmpImageHash(Bitmap bmp)
        {
            // The random number plus the current ticks keep names unique when several layers show
            // the same bitmap.
            Random rand = new Random();
            string sRand = rand.Next().ToString() + DateTime.Now.Ticks;
            if (bmp == null)
                return "ffLayer_" + sRand;
            return "ffLayer_" + bmp.GetHashCode().ToString() + sRand;
        }
        #endregion
        #region [Public Member Functions]
        public bool CheckRectangleIntersection(Rectangle rectA, Rectangle rectB)
        {
            return rectA.IntersectsWith(rectB);
        }
        public bool CheckRectangleIntersectionWithAnyLayer(Rectangle rect)
        {
            bool bIntersection = false;
            // Only sibling layers are tested; the layer itself and other controls on the panel are
            // ignored.
            foreach (Control ctl in panelParent.Controls)
            {
                FlickFreeLayer ffl = ctl as FlickFreeLayer;
                if (ffl == null || this.Equals(ffl))
                    continue;
                Rectangle rectClip = new Rectangle(ffl.Location, ffl.Size);
                if (CheckRectangleIntersection(rect, rectClip))
                {
                    bIntersection = true;
                    break;
                }
            }
            return bIntersection;
        }
        public bool CheckRectangleOutOfPanelParent(Rectangle rect)
        {
            Rectangle rectContainer = new Rectangle(Point.Empty, panelParent.Size);
            return !rectContainer.Contains(rect);
        }
        #endregion
        #region [Private Member Functions]
        private Point? CalculateNonoverlappingLocation(Point pointStartLocation)
        {
            // Search goes row by row from the start point, and every row starts at the same X, so
            // spots left of it are never tried; cost grows with panel area times the number of
            // layers.
            for (int y = pointStartLocation.Y; y < panelParent.Height; y++)
            {
                for (int x = pointStartLocation.X; x < panelParent.Width; x++)
                {
                    Point pointTestLocation = new Point(x, y);
                    Rectangle rectPossibleRect = new Rectangle(pointTestLocation, this.Size);
                    if (!CheckRectangleOutOfPanelParent(rectPossibleRect))
                        if (!CheckRectangleIntersectionWithAnyLayer(rectPossibleRect))
                            return pointTestLocation;
                }
            }
            return null;
        }
        #endregion
    }
}
