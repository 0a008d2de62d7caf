/*
 * Burst record with name, start, width and its steps; Steps starts empty and Name starts as
 * "Burst".
 */
using System.Collections.Generic;

namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectBurst
	{
		public string Name { get; set; }

		public double Start { get; set; }

		public double Width { get; set; }

		public List<ProjectStep> Steps { get; set; }

		public ProjectBurst()
		{
			this.Name = "Burst";
			this.Steps = new List<ProjectStep>();
		}
	}
}
