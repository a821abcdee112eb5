/*
 * Shows one image as a child control of a host panel and keeps it from overlapping the panel's
 * other layers. A constructor stores the image or its file path. FlickFreeLayerInitialize then
 * loads and sizes it, scans for the first free spot and wires the paint and mouse handlers, and
 * only after that is the layer added to the panel. Dragging runs MouseDown, MouseMove and MouseUp
 * over shared drag fields: the layer follows the pointer, clamped inside the panel, and turns red
 * while it overlaps another layer. On release it snaps back to its last free spot.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace UITexMaker
{
    public class FlickFreeLayer : Panel // Floating
    {
        private Panel panelParent;
        private string szFullImageFilename;
        /// <summary>
        /// Hover state, whether a drag is running, and whether the current drag position overlaps
        /// another layer; the paint handler shows these as border colors.
        /// </summary>
        private bool bMouseFocused, bMouseDragging, bDraggingLocationInvalid;
        private bool bMouseFocusedInList;
        /// <summary>
        /// Set at MouseDown. The layer's location and the pointer position there give the grab
        /// offset. The last valid location is where MouseUp puts the layer back if the drag ends on
        /// an overlap.
        /// </summary>
        private Point pointDraggingOriginalRecordLocation, pointDraggingOriginalMouseDownPosition, pointDraggingLastValidLocation;
        /// <summary>
        /// True only from the Bitmap constructor; the filename constructor leaves it false, so
        /// FlickFreeLayerInitialize loads the image from disk.
        /// </summary>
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
        public bool MouseFocusedInList
        {
            get
            {
                return bMouseFocusedInList;
            }
            set
            {
                bMouseFocusedInList = value;
                // Refresh repaints at once, so the list highlight border appears or clears as soon
                // as the flag changes.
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
                // Repaints so the drawn frame number follows the new value.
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
            // User painting with double buffering draws each frame off screen, so repainting
            // during a drag does not flicker.
            base.SetStyle(ControlStyles.UserPaint, true);
            base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            base.SetStyle(ControlStyles.DoubleBuffer, true);
            this.panelParent = panelParent;
            szFullImageFilename = "";
            bmpImage = bmp;
            bIsNonfileImage = true;
            // On failure the layer is disposed and never added to panelParent.Controls.
            if (!FlickFreeLayerInitialize(pointLocation))
            {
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
            // A file layer has no remembered location, so the placement scan starts at the panel's
            // top-left corner.
            if (!FlickFreeLayerInitialize(Point.Empty))
            {
                this.Dispose();
                return;
            }
            panelParent.Controls.Add(this); // me!
        }
        /// <summary>
        /// Shows a message and returns false when the file is missing, the image cannot be loaded,
        /// or no free spot fits; the handlers are attached only on success. It runs before this
        /// layer is in panelParent.Controls, so the overlap checks see only the other layers.
        /// </summary>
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
            // Size has to match the image before the placement scan, because the scan tests
            // rectangles of this size.
            if (bmpImage != null)
                Size = bmpImage.Size;
            else
                Size = Size.Empty;
            Invalidate();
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
            // Width-1 and Height-1 keep the border's right and bottom edges inside the control, so
            // a 20x10 layer gets a 19x9 rectangle. Max(1, ...) keeps the rectangle at least one
            // pixel on each side for tiny images.
            Size penSize = new Size(Math.Max(1, this.Width - 1), Math.Max(1, this.Height - 1));
            // The order sets which state wins: the image list's highlight, then blocked drag, then
            // dragging, then hover.
            if (bMouseFocusedInList)
                using (Pen pen = new Pen(Brushes.Magenta, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bDraggingLocationInvalid)
                using (Pen pen = new Pen(Brushes.Red, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bMouseDragging)
                using (Pen pen = new Pen(Brushes.Blue, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            else if (bMouseFocused)
                using (Pen pen = new Pen(Brushes.Green, 3)) e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, penSize));
            // The frame number is drawn only on layers at least 10 by 10 pixels.
            if (this.Size.Width >= 10 && this.Size.Height >= 10)
                e.Graphics.DrawString(FrameIndex.ToString(), fontFrameIndex, Brushes.Blue, new PointF(2f, 2f));
        }
        private void FlickFreeLayer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The pointer and the layer are both measured in panel coordinates, so their
                // difference is the grab offset that MouseMove subtracts.
                pointDraggingOriginalRecordLocation = Location;
                pointDraggingOriginalMouseDownPosition = panelParent.PointToClient(Control.MousePosition);
                pointDraggingLastValidLocation = Location;
                bMouseDragging = true;
                bDraggingLocationInvalid = false;
                // Brought to front so the dragged layer draws above any layer it passes over.
                BringToFront();
                Refresh();
            }
        }
        private void FlickFreeLayer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!bMouseDragging)
                return;
            Point pointAbsoluteMoving = panelParent.PointToClient(Control.MousePosition);
            // Subtracts the grab offset, then clamps into 0 to panel size minus layer size.
            // Example: a 30-wide layer at X=40 in a 100-wide panel is grabbed with the pointer at
            // X=50, an offset of 10. With the pointer at X=95 this gives 85, which is clamped to
            // 70.
            Point pointActuallyMoving = new Point(Math.Min(panelParent.Size.Width - Size.Width, Math.Max(0, pointAbsoluteMoving.X - (pointDraggingOriginalMouseDownPosition.X - pointDraggingOriginalRecordLocation.X))),
                Math.Min(panelParent.Size.Height - Size.Height, Math.Max(0, pointAbsoluteMoving.Y - (pointDraggingOriginalMouseDownPosition.Y - pointDraggingOriginalRecordLocation.Y))));
            Rectangle rectDraggingScope = new Rectangle(pointActuallyMoving, Size);
            // This is true only when the layer is larger than the panel, where the clamp goes
            // negative; in that case the layer stays where it is.
            if (CheckRectangleOutOfPanelParent(rectDraggingScope))
                return;
            // Refresh runs only when the invalid flag flips, not on every mouse move.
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
            // The layer follows the pointer even onto an overlap; only free spots are recorded as
            // the last valid location.
            Location = pointActuallyMoving;
        }
        private void FlickFreeLayer_MouseUp(object sender, MouseEventArgs e)
        {
            bMouseDragging = false;
            // A drag that ends on an overlap returns the layer to the last free spot seen during
            // the move.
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
        /// <summary>
        /// Only the file-name part is used, so two files with the same name in different folders
        /// produce the same Name.
        /// </summary>
        public static string FormatLayerNameByImageFilename(string szFilename)
        {
            szFilename = Path.GetFileName(szFilename);
            return "ffLayer_" + szFilename;
        }
        public static string FormatLayerNameByBmpImageHash(Bitmap bmp)
        {
            // A random value plus the current tick count makes names differ between bitmaps that
            // share a hash code.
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
        /// <summary>
        /// Skips controls that are not layers, and skips this layer. Rectangle.IntersectsWith needs
        /// a real overlap, so layers that only share an edge count as free.
        /// </summary>
        public bool CheckRectangleIntersectionWithAnyLayer(Rectangle rect)
        {
            bool bIntersection = false;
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
        /// <summary>
        /// True unless rect lies wholly inside the panel's size rectangle; a rect of exactly the
        /// panel's size at the origin counts as inside.
        /// </summary>
        public bool CheckRectangleOutOfPanelParent(Rectangle rect)
        {
            Rectangle rectContainer = new Rectangle(Point.Empty, panelParent.Size);
            return !rectContainer.Contains(rect);
        }
        #endregion
        #region [Private Member Functions]
        /// <summary>
        /// Scans row by row, left to right, one pixel at a time, and returns the first spot that
        /// fits and overlaps nothing; every row restarts at the start X. Example: with a 100x100
        /// panel, a 30x30 image, one layer at (0,0,30,30) and start (0,0), x from 0 to 29 overlaps,
        /// so (30,0) is returned. Returns null when nothing fits.
        /// </summary>
        private Point? CalculateNonoverlappingLocation(Point pointStartLocation)
        {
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
