/*
 * Extends a time trace definition with a trace number and the microtime window bounds in bins.
 */
namespace Burst_Analyzer.Configuration
{
	public class TimeTraceWrapperItem : TimeTraceDefItem
	{
		public int TraceNo { get; set; }
		public int MicrotimeStart_bin { get; set; }
		public int MicrotimeStop_bin { get; set; }

		public TimeTraceWrapperItem()
		{
		}
	}
}
