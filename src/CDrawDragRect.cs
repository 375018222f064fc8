/*
 * Lets a left-button drag mark out a rectangle, outlined in red: a press clears rcNew, and each
 * move with the button held rebuilds it and repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CDView
{
    /// <summary>
    /// 按住鼠标左键拖动选择区域的窗体，拖动时画出选定矩形
    /// </summary>
    public class CDrawDragRect : Form
    {
        // 拖出的矩形（客户区坐标），按下后未拖动时为空
        public Rectangle rcNew = Rectangle.Empty;
        // rcNew 对应到原图像素的矩形
        public Rectangle rcRealNew = Rectangle.Empty;
        Point ptStart;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            ptStart = e.Location;
            rcNew = Rectangle.Empty;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Min and Max order the corners so a drag up or left still works: press at
                // (120,60), move to (40,200) gives LTRB 40,60,120,200, which is then clipped to
                // the client area.
                rcNew = Rectangle.Intersect(ClientRectangle, Rectangle.FromLTRB(Math.Min(ptStart.X, e.X), Math.Min(ptStart.Y, e.Y),
                    Math.Max(ptStart.X, e.X), Math.Max(ptStart.Y, e.Y)));
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!rcNew.IsEmpty)
                e.Graphics.DrawRectangle(Pens.Red, rcNew);
        }
    }
}
