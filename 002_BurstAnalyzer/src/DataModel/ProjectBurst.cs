/*
 * ProjectRange named "Burst" by default; the chained constructor then sets Start and Width.
 */
namespace Burst_Analyzer.DataModel
{
	public class ProjectBurst : ProjectRange
	{
		public ProjectBurst(double start, double width)
			: this()
		{
			this.Start = start;
			this.Width = width;
		}

		public ProjectBurst() : base()
		{
			this.Name = "Burst";
		}
	}
}
