/*
 * Builds a fixed-size window that plots the voltage of two channels of a simulated battery, with a
 * panel of readings and settings for each channel. The battery calls processData once per tick
 * with four strings. Each channel parses its pair and moves through its state. While recording, it
 * accumulates mAh and mWh, stores each reading in dataList keyed by second, and plots one point
 * per graph column. The graph calls updateData with a column to show that moment's readings. Save
 * writes dataList as CSV and marks it saved; Recharge and closing the window ask before discarding
 * unsaved readings, and Recharge then resets channels, graph and battery.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BatAnalyzer
{
    /// <summary>
    /// The main window: the graph with its legends, one panel per channel, and the simulated
    /// battery that feeds both channels' readings.
    /// </summary>
    class Main : Form
    {
        /// <summary>
        /// Starting voltages in volts and capacities, passed to the battery at construction and
        /// again on every Recharge, so a recharge restores these same values.
        /// </summary>
        const float START_VOLTAGE0 = 4.2f, CAPACITY0 = 600, START_VOLTAGE1 = 4.1f, CAPACITY1 = 500;
        // Readings under the termination voltage that end a discharge.
        const int UNDER_VOLTAGE_LIMIT = 3;

        public GraphPanel graph;
        public LegendPanel xLegend, yLegend;
        public Channel[] channels;
        public SimulatedBattery battery;
        public Label readLB;
        public Button saveBT, rechargeBT;

        public Main()
        {
            Text = "BatAnalyzer";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            ClientSize = new Size(720, 660);

            graph = new GraphPanel();
            graph.SetBounds(65, 10, 600, 300);
            // int.MaxValue in a channel's slot means that channel has no termination column yet;
            // record stores the column there and recharge restores this value.
            graph.terminatedTime[0] = graph.terminatedTime[1] = int.MaxValue;
            // The graph passes a column index to updateData, which turns it into a time and shows
            // the readings stored for that time.
            graph.setFunc(new UpdateDataDelegate(updateData));
            yLegend = new LegendPanel(GRAPH_TYPE.Y_AXIS);
            yLegend.SetBounds(5, 2, 58, 320);
            xLegend = new LegendPanel(GRAPH_TYPE.X_AXIS);
            xLegend.SetBounds(65, 310, 640, 45);
            // The legends receive copies of the graph's size and time span here, so they match
            // only while those graph values stay as they are after construction.
            foreach (LegendPanel legend in new LegendPanel[] { xLegend, yLegend })
            {
                legend.graphWidth = graph.Width;
                legend.graphHeight = graph.Height;
                legend.timeMax = graph.timeMax;
            }
            readLB = new Label();
            readLB.SetBounds(10, 358, 700, 20);
            Controls.AddRange(new Control[] { graph, yLegend, xLegend, readLB });

            // The battery exists before the channels so that any change to a channel's current box
            // can reach battery.setCurrent.
            battery = new SimulatedBattery(START_VOLTAGE0, CAPACITY0, START_VOLTAGE1, CAPACITY1);
            channels = new Channel[] { createChannel(0, Pens.Red, 10), createChannel(1, Pens.Green, 365) };

            saveBT = new Button();
            saveBT.Text = "Save";
            saveBT.SetBounds(10, 625, 90, 25);
            saveBT.Click += delegate
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "CSV files (*.csv)|*.csv";
                if (dialog.ShowDialog() == DialogResult.OK)
                    save(dialog.FileName);
            };
            rechargeBT = new Button();
            rechargeBT.Text = "Recharge";
            rechargeBT.SetBounds(110, 625, 90, 25);
            rechargeBT.Click += delegate { recharge(); };
            Controls.AddRange(new Control[] { saveBT, rechargeBT });

            // processData is attached before start, so the battery has its callback before it
            // begins producing ticks.
            battery.setFunc(new ProcessDataDelegate(processData));
            battery.start();
        }

        /// <summary>
        /// index selects both the channel's pair in each tick's data and its column in graph.data;
        /// left places its group box.
        /// </summary>
        Channel createChannel(int index, Pen pen, int left)
        {
            Channel c = new Channel();
            c.chanIndex = index;
            c.drawPen = pen;
            GroupBox box = new GroupBox();
            box.Text = "Channel " + (index + 1);
            box.ForeColor = pen.Color;
            box.SetBounds(left, 382, 345, 238);
            Controls.Add(box);

            string[] captions = { "Voltage (V)", "Current (mA)", "Discharge time", "Max voltage (V)",
                "Min voltage (V)", "mAh", "mWh", "Status", "Discharge current (mA)", "Termination voltage (V)" };
            // values pairs with captions by position, so both arrays must keep the same order and
            // length; the assignments inside store each control on the channel while the array is
            // built.
            Control[] values = { c.voltageLB = new Label(), c.currentLB = new Label(), c.dischargeTimeLB = new Label(),
                c.maxVoltageLB = new Label(), c.minVoltageLB = new Label(), c.mAhLB = new Label(), c.mWhLB = new Label(),
                c.statusLB = new Label(), c.currentUD = new NumericUpDown(), c.termVoltUD = new NumericUpDown() };
            for (int i = 0; i < captions.Length; i++)
            {
                Label caption = new Label();
                caption.Text = captions[i];
                // Rows are 21 pixels apart from y=20, so the tenth row starts at 209 and ends at
                // 229, inside the 238-pixel box.
                caption.SetBounds(10, 20 + i * 21, 170, 20);
                values[i].SetBounds(185, 20 + i * 21, 100, 20);
                // Black overrides the colour the value controls would inherit from the box, so
                // only the title and captions show the channel's pen colour.
                values[i].ForeColor = Color.Black;
                box.Controls.Add(caption);
                box.Controls.Add(values[i]);
            }

            c.currentUD.Maximum = 3000;
            c.currentUD.Increment = 100;
            // Every change sends the new load current to the battery for this channel, including
            // the programmatic resets to 0 on termination and recharge.
            c.currentUD.ValueChanged += delegate { battery.setCurrent(c.chanIndex, (float)c.currentUD.Value); };
            c.termVoltUD.Maximum = 5;
            c.termVoltUD.DecimalPlaces = 2;
            c.termVoltUD.Increment = 0.1M;
            c.termVoltUD.ValueChanged += delegate { c.terminationVoltage = (float)c.termVoltUD.Value; };
            // Set after the handler is attached, so the change from 0 to 3 raises ValueChanged and
            // terminationVoltage starts at 3 V.
            c.termVoltUD.Value = 3;
            c.updateLabel();
            return c;
        }

        /// <summary>
        /// Hours are not wrapped at 24: 3725 seconds gives 01:02:05 and 360000 gives 100:00:00.
        /// </summary>
        public static string toHHMMSS(int seconds)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        /// <summary>
        /// Takes one tick's readings: channel 0 voltage, channel 0 current, channel 1 voltage,
        /// channel 1 current.
        /// </summary>
        public void processData(string[] data)
        {
            foreach (Channel c in channels)
            {
                // Channel 0 reads data[0] and data[1]; channel 1 reads data[2] and data[3].
                c.voltage = float.Parse(data[c.chanIndex * 2]);
                c.current = float.Parse(data[c.chanIndex * 2 + 1]);
                c.voltageLB.Text = string.Format("{0:0.00}", c.voltage);
                c.currentLB.Text = string.Format("{0:0}", c.current);

                // Only NO_VOLTAGE and READY are re-evaluated here. A channel that becomes
                // RECORDING is counted and recorded in this same tick, so its first reading has
                // dischargeTime 1.
                if (c.state == CHANNEL_STATE.NO_VOLTAGE || c.state == CHANNEL_STATE.READY)
                    c.state = c.voltage < 0.1f ? CHANNEL_STATE.NO_VOLTAGE
                        : c.current > 0 ? CHANNEL_STATE.RECORDING : CHANNEL_STATE.READY;

                // Each reading stands for one second; after termination the recovery is still
                // plotted, but no longer counted.
                if (c.state == CHANNEL_STATE.RECORDING || c.state == CHANNEL_STATE.TERMINATED)
                {
                    c.dischargeTime++;
                    // Integer division maps seconds to columns. When timeMax is six times the
                    // width, seconds 1 to 5 land in column 0 and seconds 6 to 11 land in column 1.
                    c.x1 = c.dischargeTime * graph.Width / graph.timeMax;
                    if (c.state == CHANNEL_STATE.RECORDING)
                        record(c);
                    plot(c);
                }
                c.updateLabel();
            }
        }

        void record(Channel c)
        {
            // Each reading covers one second, so current/3600 is that second's mAh: 500 mA for six
            // readings adds 500*6/3600 ≈ 0.83. mwh also multiplies in the voltage.
            c.mah += c.current / 3600;
            c.mwh += c.voltage * c.current / 3600;
            c.maxVoltage = Math.Max(c.maxVoltage, c.voltage);
            c.minVoltage = Math.Min(c.minVoltage, c.voltage);
            c.maxCurrent = Math.Max(c.maxCurrent, c.current);
            c.minCurrent = Math.Min(c.minCurrent, c.current);
            // Each entry is a 1x2 array of voltage then current, read back at [0,0] and [0,1] by
            // updateData and save.
            c.dataList[c.dischargeTime] = new float[,] { { c.voltage, c.current } };
            c.dataIsSaved = false;

            c.dischargeTimeLB.Text = toHHMMSS(c.dischargeTime);
            c.maxVoltageLB.Text = string.Format("{0:0.00}", c.maxVoltage);
            c.minVoltageLB.Text = string.Format("{0:0.00}", c.minVoltage);
            c.mAhLB.Text = string.Format("{0:0.00}", c.mah);
            c.mWhLB.Text = string.Format("{0:0.00}", c.mwh);

            // The && counts only readings below the termination voltage, and nothing here resets
            // the count on a higher reading, so the three readings need not be consecutive.
            if (c.voltage < c.terminationVoltage && ++c.underVoltageCount >= UNDER_VOLTAGE_LIMIT)
            {
                c.state = CHANNEL_STATE.TERMINATED;
                c.terminatedTime = c.dischargeTime;
                // The channel keeps the termination time in seconds, while the graph gets the
                // column x1.
                graph.terminatedTime[c.chanIndex] = c.x1;
                // Switches the load off through currentUD's handler.
                c.currentUD.Value = 0;
            }
        }

        /// <summary>
        /// Columns past the right edge are skipped, as are columns already set; an unset column
        /// holds a negative value.
        /// </summary>
        void plot(Channel c)
        {
            // One point a column: the first reading that reaches a column sets it.
            if (c.x1 >= graph.Width || graph.data[c.x1, c.chanIndex] >= 0)
                return;
            // Maps voltage onto the pixel height with yMax at the top: 4.19 V on the 2.5–4.5 V
            // axis, 300 pixels high, gives (4.5−4.19)×300/2 = 46.5, truncated to 46.
            c.y1 = (int)((Setting.yMax - c.voltage) * graph.Height / (Setting.yMax - Setting.yMin));
            graph.data[c.x1, c.chanIndex] = c.y1;
            // drawOne gets the previously plotted column along with the new one; recharge sets
            // lastX1 back to 0.
            graph.drawOne(c.lastX1, c.x1, c.chanIndex);
            c.lastX1 = c.x1;
        }

        /// <summary>
        /// Shows the time at graph column x and each channel's reading recorded at that time.
        /// </summary>
        public void updateData(int x)
        {
            // The inverse of processData's column mapping. With timeMax six times the width,
            // column 1 gives second 6, and a channel with no reading stored under exactly that
            // second is left out.
            int time = x * graph.timeMax / graph.Width;
            string s = "Time " + toHHMMSS(time);
            float[,] reading;
            foreach (Channel c in channels)
                if (c.dataList.TryGetValue(time, out reading))
                    s += string.Format("    Channel {0}: {1:0.00} V  {2:0} mA", c.chanIndex + 1, reading[0, 0], reading[0, 1]);
            readLB.Text = s;
        }

        /// <summary>
        /// Writes every recorded reading as CSV: channel, time, voltage, current.
        /// </summary>
        public void save(string fileName)
        {
            // StreamWriter replaces any existing file. Channel 1's rows come first, with no
            // header, and the invariant culture keeps a dot as the decimal separator so commas
            // stay field separators.
            using (StreamWriter writer = new StreamWriter(fileName))
                foreach (Channel c in channels)
                {
                    foreach (KeyValuePair<int, float[,]> d in c.dataList)
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
                            c.chanIndex + 1, toHHMMSS(d.Key), d.Value[0, 0], d.Value[0, 1]));
                    // Each channel is marked saved only after its own rows are written; the next
                    // recorded reading clears the flag.
                    c.dataIsSaved = true;
                }
        }

        /// <summary>
        /// Returns true when nothing recorded is unsaved or the user answers Yes; it asks at most
        /// once, at the first channel with unsaved readings, and that answer covers both channels.
        /// </summary>
        bool confirmLoss()
        {
            foreach (Channel c in channels)
                if (c.dataList.Count > 0 && !c.dataIsSaved)
                    return MessageBox.Show("The recorded readings are not saved. Continue and lose them?", Text,
                        MessageBoxButtons.YesNo) == DialogResult.Yes;
            return true;
        }

        public void recharge()
        {
            if (!confirmLoss())
                return;
            foreach (Channel c in channels)
            {
                // Zeroing the current box switches the load off through its handler before the
                // channel is reset.
                c.currentUD.Value = 0;
                c.init();
                c.dataList.Clear();
                c.lastX1 = 0;
                graph.terminatedTime[c.chanIndex] = int.MaxValue;
                c.dischargeTimeLB.Text = c.maxVoltageLB.Text = c.minVoltageLB.Text = c.mAhLB.Text = c.mWhLB.Text = "";
                c.updateLabel();
            }
            battery.recharge(START_VOLTAGE0, CAPACITY0, START_VOLTAGE1, CAPACITY1);
            // Clearing the data and invalidating make the graph repaint without the old traces.
            graph.clearData();
            graph.Invalidate();
            readLB.Text = "";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancel is set before the base call, so FormClosing handlers already see the user's
            // choice.
            e.Cancel = !confirmLoss();
            base.OnFormClosing(e);
        }
    }
}
