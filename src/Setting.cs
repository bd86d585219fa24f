namespace BatAnalyzer
{
    /// <summary>
    /// The graph's grid divisions and voltage axis, shared by GraphPanel and LegendPanel.
    /// </summary>
    static class Setting
    {
        public static int xGridNum = 6;
        public static int yGridNum = 10;
        public static float yMin = 2.5f, yMax = 4.5f; // V
    }

    enum CHANNEL_STATE { NO_VOLTAGE, READY, RECORDING, TERMINATED }

    enum GRAPH_TYPE { X_AXIS, Y_AXIS }

    delegate void UpdateDataDelegate(int x);

    delegate void ProcessDataDelegate(string[] data);
}
