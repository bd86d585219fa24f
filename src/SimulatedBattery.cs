/*
 * Produces simulated voltage and current readings for two batteries on a 200 ms timer. It passes
 * them to the delegate given to setFunc as four strings: channel 0 voltage and current, then
 * channel 1 voltage and current. Each tick adds to a channel's discharged amount and picks a
 * voltage model by the share of capacity used. setCurrent sets the load, and recharge restarts
 * both batteries.
 */
using System;
using System.Windows.Forms;

namespace BatAnalyzer
{
    class SimulatedBattery
    {
        const int TIMER_INTERVAL = 200; // ms
        Channel[] channels;
        /// <summary>
        /// Ticks since the last recharge; the first voltage model uses it as time.
        /// </summary>
        int drainCount;
        private Timer timer1;
        private ProcessDataDelegate processDataDel;

        public SimulatedBattery(float v0, float cap0, float v1, float cap1)
        {
            channels = new Channel[2];
            channels[0] = new Channel();
            channels[1] = new Channel();
            recharge(v0, cap0, v1, cap1);

            timer1 = new Timer();
            timer1.Interval = TIMER_INTERVAL; // ms
            timer1.Tick += new System.EventHandler(this.timer1_Tick);
        }

        public void start()
        {
            timer1.Start();
        }

        public void stop()
        {
            timer1.Stop();
        }

        public void setFunc(ProcessDataDelegate p)
        {
            processDataDel = p;
        }

        public void timer1_Tick(System.Object sender, EventArgs e)
        {
            sendData();
        }

        public void recharge(float v0, float cap0, float v1, float cap1)
        {
            channels[0].recharge(v0, cap0);
            channels[1].recharge(v1, cap1);
            drainCount = 0;
        }

        public void sendData()
        {
            foreach (Channel c in channels)
            {
                // Adds voltage times current over 1000 each tick; 3.7 and 500 add 1.85.
                c.dischargedCap += c.voltage * c.current / 1000f;
                // Below 10% of capacity the voltage falls linearly from its start as ticks pass,
                // and v09/t09 keep the last point of this phase.
                if (c.dischargedCap < 0.1 * c.capacity)
                {
                    c.a = c.initialVoltage;
                    c.b = -c.current / 50000;
                    c.voltage = c.a + c.b * drainCount;
                    c.v09 = c.voltage;
                    c.t09 = drainCount;
                }
                else if (c.dischargedCap < 0.9 * c.capacity)
                {
                    // From 10% to 90% the drop per tick is current/200000; for a current of 500
                    // that is 0.0025, against 0.01 per tick in the first phase.
                    c.b = c.current / 200000;
                    c.a = c.v09 - c.b * c.t09;
                    c.voltage -= c.b;
                }
                else
                {
                    // Past 90% the drop per tick is current/5000, 40 times the middle rate, so 0.1
                    // for a current of 500.
                    c.b = c.current / 5000;
                    c.a = c.v01 - c.b * c.t01;
                    c.voltage -= c.b;
                }
            }
            drainCount++;
            // Without a receiver the tick still advances the simulation, but no readings are sent.
            if (processDataDel != null)
            {
                string[] readings = { channels[0].voltage + "", channels[0].current + "",
                    channels[1].voltage + "",  channels[1].current + "" };
                processDataDel(readings);
            }
        }

        public void setCurrent(int channel, float c)
        {
            // Channel numbers other than 0 and 1 are ignored.
            if (channel < 0 || channel > 1)
                return;
            channels[channel].current = c;
        }

        class Channel
        {
            public float capacity;
            public float dischargedCap;
            public float initialVoltage;
            public float voltage;
            public float current;
            public float v09, v01, t09, t01;
            public float a, b;

            public void recharge(float v, float cap)
            {
                initialVoltage = v;
                capacity = cap;
                voltage = initialVoltage;
                dischargedCap = 0;
                v09 = v01 = -1;
            }
        }
    }
}
