/*
 * ProjectRange named "Step" by default; the chained constructor then sets Start and Width.
 */
namespace Burst_Analyzer.DataModel
{
	public class ProjectStep : ProjectRange
	{
		public ProjectStep(double start, double width)
			: this()
		{
			this.Start = start;
			this.Width = width;
		}

		public ProjectStep() : base()
		{
			this.Name = "Step";
		}
	}
}
