/*
 * Draws two channels' voltage curves on a black grid, with one panel column per stored point. The
 * data array holds a y pixel per column for each channel, and -1 marks an empty column. OnResize
 * sizes and clears that array, and OnPaint redraws the grid and joins each channel's points.
 * drawOne adds a single segment straight onto the panel between repaints. Pressing or dragging the
 * mouse passes the x coordinate to the delegate given to setFunc.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BatAnalyzer
{
    class GraphPanel:Panel
    {
        public int validWidth;
        public int timeMax = 3600; // in seconds
        /// <summary>
        /// Indexed [column, channel].
        /// </summary>
        public int[,] data;
        static Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
        Graphics g, graphics;
        static StringFormat rightAlignFormat = new StringFormat();
        static StringFormat centerAlignFormat = new StringFormat();
        Pen redPen, greenPen, yellowPen;
        int x0, x1;
        /// <summary>
        /// Per-channel column after which that curve is drawn yellow instead of red (channel 0) or
        /// green (channel 1).
        /// </summary>
        public int[] terminatedTime=new int[2];
        bool isMouseDown;
        UpdateDataDelegate updateDataDel;

        public GraphPanel()
        {
            rightAlignFormat.Alignment = StringAlignment.Far;
            centerAlignFormat.Alignment = StringAlignment.Center;
            redPen = new Pen(Color.Red);
            greenPen = new Pen(Color.Green);
            yellowPen = new Pen(Color.Yellow);

            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this._MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this._MouseMove);
        }

        private void _MouseDown(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            isMouseDown = true;
            // setFunc must have been called before the first click, because the delegate is
            // invoked without a null check.
            updateDataDel(e.X);
        }

        private void _MouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            isMouseDown = false;
        }

        private void _MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (isMouseDown)
                updateDataDel(e.X);
        }

        public void setFunc(UpdateDataDelegate p)
        {
            updateDataDel = p;
        }

        public void clearData()
        {
            for (int i = 0; i < Width; i++)
                data[i, 1] = data[i, 0] = -1;
            x0 = -1;
            validWidth = 0;

        }

        public void drawOne(int x0,int x1, int channel)
        {
            // Rejects a start column below 0 or at or past the last column, so a segment never
            // starts at the right edge.
            if (x0 < 0 || x0 >= Width - 1)
                return;
            // Uses the Graphics created in OnResize, so this works only after a resize, and its
            // strokes last until the next paint clears the panel.
            graphics.DrawLine(x0 > terminatedTime[channel] ? yellowPen : (channel == 0 ? redPen : greenPen), x0, data[x0, channel], x1, data[x1, channel]);
        }

        protected override void OnResize(EventArgs eventargs)
        {
            // The buffer only grows, so after shrinking, clearData resets only the visible
            // columns.
            if (data == null || data.GetLength(0) < Width)
                data = new int[Width, 2];

            if (graphics == null)
                graphics = this.CreateGraphics();

            clearData();
            base.OnResize(eventargs);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BackColor = Color.Black;
            g = e.Graphics;
            g.Clear(Color.Black);

            int v;

            for (int i = 0; i <= Setting.yGridNum; i++)
            {
                v=i*Height/Setting.yGridNum;
                // The last line is pulled in one pixel so it stays inside the panel; with Height
                // 400 and 8 grids, lines fall at 0, 50 … 350 and 399.
                if (i == Setting.yGridNum)
                    v--;
                g.DrawLine(Pens.Gray, 0, v, Width, v);
            }

            for (int i = 0; i <= Setting.xGridNum; i++)
            {
                v=i*Width/Setting.xGridNum;
                if (i == Setting.xGridNum)
                    v--;
                g.DrawLine(Pens.Gray, v, 0, v, Height);
            }

            for (int c = 0; c < 2; c++)
            {
                x0 = x1 = 0;
                for (int i = 0; i < Width - 1; i+=1)
                {
                    // Each channel's own column decides whether it has a point; its curve is joined
                    // across skipped columns.
                    while (data[i, c] < 0)
                    {
                        i++;
                        if (i >= Width)
                            break;
                    }
                    // Reaching Width means this channel has no further points.
                    if (i == Width)
                        break;

                    x1 = i;

                    if (x0 >= 0)
                    {
                        // Same colour rule as drawOne.
                        g.DrawLine(x0 > terminatedTime[c] ? yellowPen : (c == 0 ? redPen : greenPen), x0, data[x0, c], x1, data[x1, c]);
                    }

                    x0 = x1;
                }
            }
            base.OnPaint(e);
        }
    }
}
