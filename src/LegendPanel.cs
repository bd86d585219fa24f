/*
 * Paints the axis labels beside the graph. The X-axis variant writes a time at each vertical grid
 * line and then a title. The Y-axis variant writes a voltage at each horizontal grid line and then
 * a rotated title. graphWidth, graphHeight and timeMax are used in place of this panel's own size,
 * so they must match the graph for the labels to line up with its grid.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BatAnalyzer
{
    class LegendPanel:Panel
    {
        static Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
        static StringFormat rightAlignFormat = new StringFormat();
        static StringFormat centerAlignFormat = new StringFormat();
        GRAPH_TYPE type;
        Graphics g;
        string s;
        public int graphWidth, graphHeight;
        public int timeMax = 3600; // in seconds

        public LegendPanel(GRAPH_TYPE type)
        {
            this.type = type;
            rightAlignFormat.Alignment = StringAlignment.Far;
            centerAlignFormat.Alignment = StringAlignment.Center;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BackColor = Color.Black;
            g = e.Graphics;            
            g.Clear(Color.Black);

            int v;

            if (type == GRAPH_TYPE.X_AXIS)
            {
                for (int i = 0; i <= Setting.xGridNum; i++)
                {
                    v=i*graphWidth/Setting.xGridNum;

                    // The last label would start past the graph's right edge, so it is
                    // right-aligned at a point 30 pixels further on.
                    if (i < Setting.xGridNum)
                        g.DrawString(Main.toHHMMSS(i * timeMax / Setting.xGridNum), font, Brushes.White, v, 5);
                    else                    
                        g.DrawString(Main.toHHMMSS(i * timeMax / Setting.xGridNum), font, Brushes.White, v+30, 5,rightAlignFormat);
                }
                g.DrawString("Time (hh:mm:ss)", font, Brushes.White, Width / 2, 25,centerAlignFormat);
            }
            else if (type == GRAPH_TYPE.Y_AXIS)
            {
                for (int i = 0; i <= Setting.yGridNum; i++)
                {
                    // Counts up from the bottom, so yMin lands at graphHeight and yMax at the top;
                    // with graphHeight 400 and 4 grids, i = 1 sits at y 300.
                    v = (Setting.yGridNum-i)*graphHeight / Setting.yGridNum;
                    s = string.Format("{0:0.00}", Setting.yMin + i * (Setting.yMax - Setting.yMin) / Setting.yGridNum);
                    g.DrawString(s, font, Brushes.White, 50f, v,rightAlignFormat);
                }

                SizeF sz = g.VisibleClipBounds.Size;
                // Moving the origin to the bottom and rotating 270 degrees makes the text run
                // upward. Swapping height and width in the rectangle centres the title along the
                // panel's height.
                g.TranslateTransform(0, sz.Height);
                g.RotateTransform(270);
                g.DrawString("Voltage ( V )", font, Brushes.White, new RectangleF(0,0,sz.Height,sz.Width), centerAlignFormat);
                g.ResetTransform();
            }
            base.OnPaint(e);
        }
    }
}
