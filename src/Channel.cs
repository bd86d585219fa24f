/*
 * Holds one measurement channel's latest voltage and current, running totals, extremes and state,
 * plus the Windows Forms controls that show them; init resets the run figures and updateLabel
 * writes the state into the status label.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BatAnalyzer
{
    class Channel
    {
        public int chanIndex;

        public float voltage;
        public float current;
        public float mah, mwh;
        public float maxVoltage, minVoltage;
        public float maxCurrent, minCurrent;
        public float terminationVoltage;

        public int dischargeTime;
        public int underVoltageCount;
        public int terminatedTime;

        public int x0, x1, y0, y1, lastX1;

        public Label voltageLB;
        public Label currentLB;
        public Label dischargeTimeLB;
        public Label maxVoltageLB;
        public Label minVoltageLB;
        public Label mAhLB, mWhLB;
        public Label statusLB;
        public NumericUpDown currentUD;
        public NumericUpDown termVoltUD;

        public CHANNEL_STATE state;
        public bool dataValid;
        public bool dataIsSaved;
        public Pen drawPen;

        public Dictionary<int, float[,]> dataList = new Dictionary<int,float[,]>();

        public Channel()
        {
            init();
        }

        public void init()
        {
            // Maxima start at 0 and minima at float.MaxValue, so a first sample of 3.7 compared
            // against them replaces both.
            maxVoltage = maxCurrent = 0;
            minVoltage = minCurrent = float.MaxValue;
            mah = mwh = 0;
            dischargeTime = underVoltageCount = 0;
            // int.MaxValue sits above any real elapsed time, so a time compared against it never
            // counts as terminated.
            terminatedTime = int.MaxValue;
            state = CHANNEL_STATE.NO_VOLTAGE;
        }

        public void updateLabel()
        {
            // A state outside these four leaves the label text as it was.
            if (state == CHANNEL_STATE.NO_VOLTAGE)
                statusLB.Text = "No Voltage";
            else if (state == CHANNEL_STATE.READY)
                statusLB.Text = "Ready";
            else if (state == CHANNEL_STATE.RECORDING)
                statusLB.Text = "Recording";
            else if (state == CHANNEL_STATE.TERMINATED)
                statusLB.Text = "Terminated";
        }
    }
}
