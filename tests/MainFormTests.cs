/*
 * Drives a real MainForm through the subclass Window, which calls its protected mouse and key
 * handlers directly. Each test gets a fresh window on a 1200x800 picture whose bottom-right
 * quarter is red, and Dispose closes it. The tests check sizing, drawing, drag selection and
 * printing. Print answers the print dialog through Dialogs, waits for a new PDF in the PDF folder
 * under the user profile, and reads the PDF's image line with pdfimages.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CDView.Tests
{
    public class MainFormTests : IDisposable
    {
        // Stands in for the user's mouse and keys on the real MainForm.
        class Window : MainForm
        {
            /// <summary>
            /// Show plus DoEvents lets the form finish creating and laying out before a test reads
            /// its size or draws it.
            /// </summary>
            public Window(string file) : base(Image.FromFile(file)) { Show(); Application.DoEvents(); }
            public void Press(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            public void Drag(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
            public void Release(int x, int y) => OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            public void DoubleClick(int x, int y) => OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
            /// <summary>
            /// ProcessCmdKey gets an empty Message, so only the key value reaches the form.
            /// </summary>
            public void Key(Keys key) { var m = new Message(); ProcessCmdKey(ref m, key); }
        }

        static string Picture(int width, int height)
        {
            string file = Path.Combine(Path.GetTempPath(), "cdview-" + width + "x" + height + ".png");
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // For 1200x800, red covers x 600 to 1199 and y 400 to 799; the drawing test
                // samples one point inside this area and one outside it.
                g.FillRectangle(Brushes.Red, width / 2, height / 2, width / 2, height / 2);
                bmp.Save(file);
            }
            return file;
        }

        Window win = new Window(Picture(1200, 800));

        public void Dispose() => win.Dispose();

        [Fact]
        public void Open_SizesTheWindowToThePicture_AndDrawsItScaled()
        {
            using (var portrait = new Window(Picture(600, 900)))
            {
                // The 600x900 portrait window must be 1.5 times as tall as it is wide, and the
                // landscape window's width must equal that portrait height, so both pictures get
                // the same long side.
                Assert.Equal((int)(portrait.Width * 1.5f), portrait.Height);
                Assert.Equal((int)(portrait.Width * 1.5), win.Width);
            }
            Assert.Equal((int)(win.Width * (800f / 1200f)), win.Height);
            var client = win.ClientRectangle;
            using (var shot = new Bitmap(client.Width, client.Height))
            {
                win.DrawToBitmap(shot, client);
                // At 90% across and down the sample is red, and at 40% across it is white, which
                // fits a picture drawn at scale over the whole client area.
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(client.Width * 9 / 10, client.Height * 9 / 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), shot.GetPixel(client.Width * 4 / 10, client.Height * 9 / 10).ToArgb());
            }
        }

        [Fact]
        public void Drag_SelectsTheRectangle_AndANewPressClearsIt()
        {
            win.Press(120, 60);
            win.Drag(40, 200);
            Assert.Equal(Rectangle.FromLTRB(40, 60, 120, 200), win.rcNew);
            win.Press(10, 10);
            Assert.True(win.rcNew.IsEmpty);
        }

        // Drags from a to b, answers OK to the print dialog, and gives the columns of the printed
        // PDF's image line from pdfimages -list (width 3, height 4, x-ppi 12, y-ppi 13).
        string[] Print(Point a, Point b)
        {
            string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            Directory.CreateDirectory(pdfs);
            // Counting the PDFs first lets the loop below tell when the printout has arrived.
            int before = Directory.GetFiles(pdfs, "*.pdf").Length;
            win.Press(a.X, a.Y);
            win.Drag(b.X, b.Y);
            Assert.Single(Dialogs.Ok(() => win.Release(b.X, b.Y)));
            string pdf = null;
            // Polls up to 300 times at 100 ms, about 30 seconds, and takes the newest PDF once the
            // count grows.
            for (int i = 0; i < 300 && pdf == null; i++, Thread.Sleep(100))
                pdf = Directory.GetFiles(pdfs, "*.pdf").Length > before
                    ? Directory.GetFiles(pdfs, "*.pdf").OrderBy(File.GetLastWriteTime).Last() : null;
            Assert.NotNull(pdf);
            var list = Process.Start(new ProcessStartInfo("pdfimages", "-list \"" + pdf + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
            // pdfimages -list prints two header lines, so line index 2 is the first image;
            // splitting on whitespace gives its columns.
            return list.StandardOutput.ReadToEnd().Split('\n')[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void Release_OK_PrintsTheRegionFromTheFullImage()
        {
            var client = win.ClientRectangle;
            var image = Print(new Point(client.Width / 4, client.Height / 4), new Point(client.Width / 2, client.Height));
            float rx = 1200f / client.Width, ry = 800f / client.Height;
            var sel = win.rcNew;
            // rcRealNew must be rcNew scaled per axis by picture size over client size and
            // truncated: with an 800-pixel-wide client, rx is 1.5, so left 200 becomes 300.
            Assert.Equal(new Rectangle((int)(sel.Left * rx), (int)(sel.Top * ry), (int)(sel.Width * rx), (int)(sel.Height * ry)), win.rcRealNew);
            // The page holds the source picture at full resolution, clipped to the region.
            Assert.Equal(new[] { "image", "1200", "800" }, image.Skip(2).Take(3));
        }

        [Fact]
        public void Print_KeepsTheRegionsShape_WithinThe200By280Box()
        {
            var client = win.ClientRectangle;
            // A landscape region prints as drawn, not stretched into a portrait box: both sides at one scale.
            var image = Print(new Point(0, 0), new Point(client.Width, client.Height / 2));
            Assert.InRange(float.Parse(image[13]) / float.Parse(image[12]), 0.97f, 1.03f);
            // Pixels divided by pixels per inch gives the printed width in inches, the baseline
            // for the narrow region.
            float across = win.rcRealNew.Width / float.Parse(image[12]);
            // A narrow region, under 200 pixels across, is still held to 280 high: 1.4 times the
            // 200 that the landscape one took across.
            image = Print(new Point(0, 0), new Point(client.Width / 10, client.Height));
            Assert.InRange(win.rcRealNew.Height / float.Parse(image[13]) / across, 1.37f, 1.43f);
        }

        [Fact]
        public void Release_Cancel_OrAClick_OrADoubleClick_PrintsNothing()
        {
            win.Press(10, 10);
            win.Drag(100, 100);
            // The print dialog is cancelled first; after that, a second release with no new drag,
            // a click without a drag, and a release after a double click must each open no dialog.
            Assert.Single(Dialogs.Answer(() => win.Release(100, 100), f => f.CancelButton));
            Assert.Empty(Dialogs.Ok(() => win.Release(100, 100)));
            win.Press(20, 20);
            Assert.Empty(Dialogs.Ok(() => win.Release(20, 20)));
            win.Press(10, 10);
            win.Drag(100, 100);
            win.DoubleClick(100, 100);
            Assert.Empty(Dialogs.Ok(() => win.Release(100, 100)));
            // rcRealNew is expected to stay empty through all four releases.
            Assert.True(win.rcRealNew.IsEmpty);
        }

        [Fact]
        public void Escape_ClosesTheWindow()
        {
            win.Key(Keys.Escape);
            // Escape is expected to dispose the window, not just hide it.
            Assert.True(win.IsDisposed);
        }
    }
}
