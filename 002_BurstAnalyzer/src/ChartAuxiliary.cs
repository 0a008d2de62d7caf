/*
 * Holds one chart mode for the whole application and derives the auxiliary chart's axis titles,
 * chart title and main-chart synchronisation from it. Each property reads the static Mode on every
 * access, so changing Mode changes all the values together. Any mode without its own case falls to
 * the default branch.
 */
namespace Burst_Analyzer
{
    public static class ChartAuxiliary
    {
        /// <summary>
        /// True only for AuxiliaryFunction mode; ACF, CCF and any other mode return false.
        /// </summary>
        public static bool SynchedWithMainChart
        {
            get
            {
                switch (Mode)
                {
                    default:
                        return false;
                    case ChartAuxModes.AuxiliaryFunction:
                        return true;
                }
            }
        }
        public static ChartAuxModes Mode { get; set; }
        /// <summary>
        /// ACF and CCF share the lag axis title "tau (ms)"; all other modes use "time (ms)".
        /// </summary>
        public static string TitleX
        {
            get
            {
                switch (Mode)
                {
                    default:
                        return "time (ms)";
                    case ChartAuxModes.ACF:
                        return "tau (ms)";
                    case ChartAuxModes.CCF:
                        return "tau (ms)";
                    case ChartAuxModes.AuxiliaryFunction:
                        return "time (ms)";
                }
            }
        }
        /// <summary>
        /// Returns the same text as Title for each mode.
        /// </summary>
        public static string TitleY
        {
            get
            {
                switch (Mode)
                {
                    default:
                        return "Chart";
                    case ChartAuxModes.ACF:
                        return "ACF";
                    case ChartAuxModes.CCF:
                        return "CCF";
                    case ChartAuxModes.AuxiliaryFunction:
                        return "Auxiliary Function";
                }
            }
        }
        public static string Title
        {
            get
            {
                switch (Mode)
                {
                    default:
                        return "Chart";
                    case ChartAuxModes.ACF:
                        return "ACF";
                    case ChartAuxModes.CCF:
                        return "CCF";
                    case ChartAuxModes.AuxiliaryFunction:
                        return "Auxiliary Function";
                }
            }
        }
    }
}
