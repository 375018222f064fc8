/*
 * Shows an image stretched to fill the form, draws instruction text over it, and prints the part
 * of the image under a selected rectangle. The constructor sizes the window to the image's aspect,
 * OnLoad copies the image into img, and DrawImage rebuilds imgResize at client size on every paint
 * and resize. The print handler uses imgResize's size to map the screen rectangle rcNew back to
 * image pixels. nDblClick ties the mouse events together: a press arms printing, and LoadImage or
 * a finished print disarms it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;


namespace CDView
{
    public partial class MainForm : CDrawDragRect
    {
        /// <summary>
        /// -1 after LoadImage or a print, 0 after a mouse press; OnMouseUp prints only when it is
        /// not -1.
        /// </summary>
        public int  nDblClick;
        /// <summary>
        /// Client-sized stretched copy of img; PrintPage divides by its size, so it must exist
        /// before printing.
        /// </summary>
        Image imgResize = null;
        Image img = null;
        /// <summary>
        /// Image passed to the constructor; img stays null until LoadImage copies this in, so
        /// DrawImage draws nothing before load.
        /// </summary>
        Image fromImg = null;
        /// <summary>
        /// Image-to-screen scale factors, set in PrintPage from img and imgResize.
        /// </summary>
        float iRatioX;
        float iRatioY;
        /// <summary>
        /// Height over width of the source image, used to size the window.
        /// </summary>
        float ratioNum;

        /// <summary>
        /// Shows the source image, queues a repaint and disarms printing so a mouse up without a
        /// new press does nothing.
        /// </summary>
        public void LoadImage()
        {
            this.img = this.fromImg;
            this.Invalidate();
            nDblClick = -1;
        }
         

        public MainForm(Image image1)
        {
            //
            // Required for Windows Form Designer support
            // 
            InitializeComponent();
            this.Text = "图像选定区域打印";
            this.fromImg = image1;
            // Example: an 800x600 image gives 0.75; being wider than tall, a 600 wide window
            // becomes 900 and then 675 high.
            ratioNum = (float)this.fromImg.Height / this.fromImg.Width;
            if (fromImg.Width > fromImg.Height)
            {
                Width = (int)(Width * 1.5);
            }
            Height = (int)(Width*ratioNum);
        }

       
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.WindowState = FormWindowState.Normal;
            LoadImage();
        }

        /// <summary>
        /// Disposes the previous bitmap, stretches img into a new client-sized bitmap, then draws
        /// it on the paint Graphics or on one made from the form; a zero-sized client skips the new
        /// bitmap.
        /// </summary>
        public void DrawImage(PaintStruct ps)
        {
            if (this.img == null) return;
            if (this.imgResize != null)
                this.imgResize.Dispose();

            //创建一个画布
            if (ClientRectangle.Width > 0 && ClientRectangle.Height > 0)
            {
                {
                    imgResize = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
                    Graphics graphics = Graphics.FromImage(imgResize);
                    graphics.DrawImage(img, ClientRectangle);
                    graphics.Dispose();
                }
                
                
                // Paint calls use the event's Graphics; resize calls have none and create their
                // own.
                if (ps.isPaint)
                {
                    ps.dc.DrawImage(imgResize, ClientRectangle);
                }
                else
                {
                    Graphics graphics = this.CreateGraphics();
                    graphics.DrawImage(imgResize, ClientRectangle);
                    graphics.Dispose();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            PaintStruct ps;
            ps.dc = e.Graphics;
            ps.isPaint = true;
            this.DrawImage(ps);
            // Text is drawn after the image so it lies on top, anchored a tenth across and a
            // quarter down.
            ReflectedBLockText(e.Graphics, new Point(ClientRectangle.Width / 10, ClientRectangle.Height / 4));
            base.OnPaint(e);
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            LoadImage();
        }

        /// <summary>
        /// Redraws at once at the new size instead of waiting for a paint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            PaintStruct ps;
            ps.dc = null;
            ps.isPaint = false;
            this.DrawImage(ps);
            base.OnResize(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Repaints and arms printing before the base class handles the press.
            this.Invalidate();
            nDblClick = 0;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // An empty or inverted selection never prints; the base handler still runs in every
            // branch.
            if (rcNew.Width <= 0 || rcNew.Height <= 0)
            {
                base.OnMouseUp(e);
                return;
            }
            if (nDblClick == -1)
            {
                base.OnMouseUp(e);
            }
            else
            {
                printDialog1.Document = printDocument1;
                if (printDialog1.ShowDialog() == DialogResult.OK)
                {
                    printDocument1.Print();
                }
                // Disarms so the next release needs a new press before printing again.
                nDblClick = -1;
                base.OnMouseUp(e);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the form, but the key still goes to the base handler.
            if (keyData == Keys.Escape)
            {
                this.Close();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public void BlockText(Graphics dc, int x, int y)
        {
            Font f = new Font("verdana", 12, FontStyle.Bold);
            string s = "按住鼠标左健拖动...选择区域...";
            int i = 0;
            dc.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            dc.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            // Seven black copies shifted one pixel down-right each form a solid shadow; the
            // gradient copy then sits at offset 7.
            for (i = 0; i < 7; i++)
            {
                dc.DrawString(s, f, Brushes.Black, new PointF(x + i, y + i));
            }
            // Gradient cell is an eighth of the text size measured with the form font, e.g. 160x16
            // gives 20x2, and TileFlipXY repeats it mirrored across the text.
            SizeF the_size = dc.MeasureString(s, this.Font);
            the_size.Width /= 8;
            the_size.Height /= 8;

            PointF the_point = new PointF(x + i, y + i);
            RectangleF the_rect = new RectangleF(the_point, the_size);

            System.Drawing.Drawing2D.LinearGradientBrush linear_brush = new System.Drawing.Drawing2D.LinearGradientBrush(the_rect, Color.Yellow, Color.Red, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            linear_brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipXY;

            dc.DrawString(s, f, linear_brush, the_point);
            linear_brush.Dispose();
            f.Dispose();

        }

        // Display text with a mirrored "fade-out" underneath.
        public void ReflectedBLockText(Graphics dc, Point pt)
        {
            Point sPoint = pt;
            // Puts the instruction block below the heading, e.g. a client height of 702 gives an
            // offset of 200.
            sPoint.Offset(0, ClientRectangle.Height * 100 / 351);
            BlockText(dc, sPoint.X, sPoint.Y);

            string s = "区域选择";
            Font f = new Font("verdana", 15, FontStyle.Bold);
            SizeF sze = dc.MeasureString(s, f);
            StringFormat fmt = StringFormat.GenericDefault;

            Rectangle the_rect = new Rectangle(pt.X, pt.Y, (int)(sze.Width + 1), (int)(sze.Height + 1));

            System.Drawing.Drawing2D.LinearGradientBrush linear_brush = null;

            
                // Vertical gradient from red at a quarter of the text height to white at an
                // eighth, repeated across the text.
                linear_brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, the_rect.Height / 4), new Point(0, the_rect.Height / 8), Color.Red, Color.White);
                linear_brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;

            
            // Translate the drawing origin.
            dc.TranslateTransform(pt.X, pt.Y);
            // Saved after the translation, so Restore removes only the mirror scale.
            System.Drawing.Drawing2D.GraphicsState saved_state = dc.Save();

            // Draw the text a few times offset to the left/down, creating a borderish effect.
            int i = 0;
            // Five yellow copies shifted left and down; afterwards i is 5, placing the gradient
            // copy at (-5, 5).
            for (i = 0; i < 5; i++)
            {
                dc.DrawString(s, f, Brushes.Yellow, -i, i);
            }

            // Draw the text using the gradient brush

            dc.DrawString(s, f, linear_brush, -i, i, fmt);


            // Scale y by -1 to mirror/flip the plain text on the screen another way.
            dc.ScaleTransform(1, -1);


            // Draw the flipped text.
            dc.DrawString(s, f, linear_brush, -i, (float)(-1.59 * sze.Height), fmt);

            // Restore the graphics context.
            dc.Restore(saved_state);
            // Brush and font are created on every paint, so they are freed here.
            linear_brush.Dispose();
            f.Dispose();
        }

        /// <summary>
        /// Maps rcNew from screen pixels to image pixels by the stretch ratios, e.g. a 1600x1200
        /// image on an 800x600 client gives 2, so (100,50,200,100) becomes (200,100,400,200).
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            this.printDocument1.DocumentName = "选定区域图像打印";
            this.printDocument1.OriginAtMargins = true;
        
            this.iRatioX = (float)this.img.Width / this.imgResize.Width;
            this.iRatioY = (float)this.img.Height / this.imgResize.Height;
            
            Point location = new Point(0,0);
            location.X = (int)(this.rcNew.Left * this.iRatioX);
            location.Y = (int)(this.rcNew.Top * this.iRatioY);

            Size sizes = new Size(0,0);
            sizes.Width = (int)(this.rcNew.Width * this.iRatioX);
            sizes.Height = (int)(this.rcNew.Height * this.iRatioY);

            this.rcRealNew = new Rectangle(location, sizes);
            
            int w = rcRealNew.Width;
            int h = rcRealNew.Height;
            int t = 0;
            // Swaps so w is always the shorter side and h the longer; t is left above 0 for a
            // landscape selection, whose sides are turned back when it is drawn.
            if (w > h)
            {
                t = w;
                w = h;
                h = t;
            }
            float Ratio =(float)h/w;
            // Fits the shorter side to 200 and the longer to at most 280 (200 for a landscape
            // selection, whose longer side runs across), keeping the aspect ratio. Example: 600x900
            // gives Ratio 1.5, then w 200 and h 300, and since 300 is over 280, h 280 and w 186.
            if (w > 200) 
            {
                w = 200;
                h = (int)(w * Ratio);
            }
            if (h > (t > 0 ? 200 : 280))
            {
                h = (t > 0 ? 200 : 280);
                w = (int)(h / Ratio);
            }
            // Enlarges every unit four times, so the 200 by 280 limit prints as 800 by 1120 in the
            // page's default unit.
            e.Graphics.PageScale = 4.0f;
            // For a landscape selection the destination turns w and h back, so the longer side
            // runs across.
            e.Graphics.DrawImage(this.img, new Rectangle(0, 0, t > 0 ? h : w, t > 0 ? w : h),
            this.rcRealNew, GraphicsUnit.Pixel);

        }

    }
}
