/*
 * Step record with name, start and width; Name defaults to "Step".
 */
namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectStep
	{
		public string Name { get; set; }

		public double Start { get; set; }

		public double Width { get; set; }

		public ProjectStep()
		{
			this.Name = "Step";
		}
	}
}
