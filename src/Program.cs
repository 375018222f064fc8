/*
 * Loads the image named by the first command-line argument and runs MainForm on it as the main
 * window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CDView
{
    static class Program
    {
        /// <summary>
        /// 打开命令行参数指定的图像文件
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(Image.FromFile(args[0])));
        }
    }
}
