using System.Drawing;

namespace CDView
{
    /// <summary>
    /// 绘图参数：isPaint 为 true 时在 dc 上绘制，否则在窗体上绘制
    /// </summary>
    public struct PaintStruct
    {
        public Graphics dc;
        public bool isPaint;
    }
}
