/*
 * Builds the real main window and feeds it ticks by calling battery.sendData directly, so every
 * reading comes from SimulatedBattery in step with the asserts. The tests check channel state and
 * labels, accumulated mAh, stored readings and plotted columns, termination, the click readout,
 * CSV output, recharge and a rendered graph.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace BatAnalyzer
{
    /// <summary>
    /// Each test runs the main window with its SimulatedBattery, delivering ticks with sendData.
    /// </summary>
    public class MainTests
    {
        // The window after one idle tick and then `ticks` readings at 500 mA on channel `index`.
        static Main record(int index, int ticks)
        {
            Main main = new Main();
            // The idle tick moves both channels from NO_VOLTAGE to READY at zero current; every
            // later tick is recorded, so dischargeTime ends up equal to ticks.
            main.battery.sendData();
            main.channels[index].currentUD.Value = 500;
            for (int i = 0; i < ticks; i++)
                main.battery.sendData();
            return main;
        }

        [Fact]
        public void startShowsBothChannelsReadyWithTheirVoltage()
        {
            Main main = new Main();
            Assert.Equal("No Voltage", main.channels[0].statusLB.Text);
            main.battery.sendData();
            Assert.All(main.channels, c => Assert.Equal("Ready", c.statusLB.Text));
            Assert.Equal("4.20", main.channels[0].voltageLB.Text);
            Assert.Equal("4.10", main.channels[1].voltageLB.Text);

            // A zero voltage sends a READY channel back to NO_VOLTAGE, because READY is
            // re-evaluated on every tick.
            main.processData(new string[] { "0", "0", "4.1", "0" });
            Assert.Equal(CHANNEL_STATE.NO_VOLTAGE, main.channels[0].state);
            Assert.Equal(CHANNEL_STATE.READY, main.channels[1].state);
        }

        [Fact]
        public void aChannelGivenCurrentRecordsAndPlots()
        {
            Main main = record(0, 6);
            Channel c = main.channels[0];
            Assert.Equal("Recording", c.statusLB.Text);
            Assert.Equal("00:00:06", c.dischargeTimeLB.Text);
            // 500 mA for six one-second readings is 500*6/3600 ≈ 0.833 mAh, compared to four
            // decimal places.
            Assert.Equal(500f * 6 / 3600, c.mah, 4);
            // Voltage falls under load, so the last reading is the lowest one.
            Assert.True(c.dataList[6][0, 0] < c.dataList[1][0, 0]);
            Assert.Equal(c.dataList[6][0, 0], c.minVoltage);
            // 4.19 V on a 2.5 to 4.5 V axis 300 pixels high.
            Assert.InRange(main.graph.data[0, 0], 45, 47);
            // Column 1 holds a later, lower voltage, which maps further down the graph to a larger
            // y.
            Assert.True(main.graph.data[1, 0] > main.graph.data[0, 0]);

            Assert.Equal(CHANNEL_STATE.READY, main.channels[1].state);
            Assert.Empty(main.channels[1].dataList);
            // -1 marks every column channel 2 never plotted.
            Assert.All(Enumerable.Range(0, main.graph.Width), x => Assert.Equal(-1, main.graph.data[x, 1]));
        }

        [Fact]
        public void readingsUnderTheTerminationVoltageEndTheDischarge()
        {
            Main main = record(0, 2);
            Channel c = main.channels[0];
            // 4.5 V is above every reading, so each later reading counts toward termination;
            // readings 1 and 2 came before this and are not counted.
            c.termVoltUD.Value = 4.5M;
            main.battery.sendData();
            Assert.Equal(CHANNEL_STATE.RECORDING, c.state);
            main.battery.sendData();
            // The fifth reading brings the count to three and ends the discharge at second 5,
            // which still falls in column 0.
            main.battery.sendData();
            Assert.Equal("Terminated", c.statusLB.Text);
            Assert.Equal(0, c.currentUD.Value);
            Assert.Equal(5, c.terminatedTime);
            Assert.Equal(0, main.graph.terminatedTime[0]);
            Assert.Equal(int.MaxValue, main.graph.terminatedTime[1]);

            float mah = c.mah;
            // After termination the load is off and nothing more is accumulated or stored,
            // although dischargeTime keeps advancing.
            main.battery.sendData();
            Assert.Equal("0", c.currentLB.Text);
            Assert.Equal(mah, c.mah);
            Assert.Equal("00:00:05", c.dischargeTimeLB.Text);
            Assert.Equal(5, c.dataList.Count);
        }

        [Fact]
        public void aClickShowsTheReadingsRecordedAtItsTime()
        {
            Main main = record(0, 6);
            // Column 1 maps to second 6, where a reading exists; column 2 maps to second 12, after
            // the last reading, so only the time is shown.
            main.updateData(1);
            Assert.Equal(string.Format("Time 00:00:06    Channel 1: {0:0.00} V  500 mA", main.channels[0].dataList[6][0, 0]),
                main.readLB.Text);
            main.updateData(2);
            Assert.Equal("Time 00:00:12", main.readLB.Text);
        }

        [Fact]
        public void saveWritesEveryRecordedReading()
        {
            Main main = record(0, 3);
            Channel c = main.channels[0];
            // The file is deleted before the asserts, so a failing assert leaves nothing behind.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            main.save(path);
            string[] rows = File.ReadAllLines(path);
            File.Delete(path);
            Assert.Equal(3, rows.Length);
            // Channel 2 has no readings, so all three rows belong to channel 1; the third row is
            // the reading at second 3, formatted with the culture save uses.
            Assert.Equal(string.Format(CultureInfo.InvariantCulture, "1,00:00:03,{0},500", c.dataList[3][0, 0]), rows[2]);
            Assert.True(c.dataIsSaved);
            main.battery.sendData();
            Assert.False(c.dataIsSaved);
        }

        [Fact]
        public void rechargeAfterATerminatedTestRecordsAnew()
        {
            Main main = record(0, 1);
            Channel c = main.channels[0];
            // One reading followed by three under-voltage readings terminates channel 1 at second
            // 4.
            c.termVoltUD.Value = 4.5M;
            for (int i = 0; i < 3; i++)
                main.battery.sendData();
            Assert.Equal(CHANNEL_STATE.TERMINATED, c.state);
            // As after Save, so Recharge does not ask.
            c.dataIsSaved = true;
            main.recharge();
            // The tick after recharge re-evaluates the reset channel, which reads READY at zero
            // current.
            main.battery.sendData();
            Assert.Equal("Ready", c.statusLB.Text);
            Assert.Empty(c.dataList);
            Assert.Equal(-1, main.graph.data[0, 0]);
            Assert.Equal(int.MaxValue, main.graph.terminatedTime[0]);

            // A termination voltage below the battery's voltage lets the new discharge run; it
            // restarts at second 1 in column 0.
            c.termVoltUD.Value = 3;
            c.currentUD.Value = 500;
            main.battery.sendData();
            Assert.Equal(CHANNEL_STATE.RECORDING, c.state);
            Assert.Equal(1, c.dischargeTime);
            Assert.InRange(main.graph.data[0, 0], 0, 300);
        }

        [Fact]
        public void aRepaintDrawsChannel2AloneInItsColoursUntilAndAfterTermination()
        {
            // Only channel 2 carries load; it terminates after three more readings, and the
            // remaining ticks keep plotting its recovery.
            Main main = record(1, 1);
            main.channels[1].termVoltUD.Value = 4.5M;
            for (int i = 0; i < 40; i++)
                main.battery.sendData();
            Bitmap bitmap = new Bitmap(main.graph.Width, main.graph.Height);
            main.graph.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            // Collects every pixel of the first ten columns, where all of channel 2's 41 seconds
            // of points fall; the test expects both green, channel 2's pen colour, and yellow
            // among them.
            int[] colours = Enumerable.Range(0, 10).SelectMany(x => Enumerable.Range(0, bitmap.Height)
                .Select(y => bitmap.GetPixel(x, y).ToArgb())).ToArray();
            Assert.Contains(Color.Green.ToArgb(), colours);
            Assert.Contains(Color.Yellow.ToArgb(), colours);
        }
    }
}
