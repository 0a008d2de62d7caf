/*
 * Describes a time-trace window in milliseconds, given by start and width, for a named file.
 */
namespace Burst_Analyzer.Utilities
{
    public struct TimetraceRange
    {
        public double Start_ms;
        public double Width_ms;
        public string Filename;
    }


}
