/*
 * Tree item holding a Start, a Width and a ProjectProperty list; both constructors chain so
 * PropItems starts as an empty list.
 */
using System.Collections.Generic;

namespace Burst_Analyzer.DataModel
{
	public class ProjectRange : ProjectTreeItem
	{
		public double Start { get; set; }

		public double Width { get; set; }

		public List<ProjectProperty> PropItems { get; set; }

		public ProjectRange(double start, double width)
			: this()
		{
			this.Start = start;
			this.Width = width;
		}

		public ProjectRange()
		{
			PropItems = new List<ProjectProperty>();
		}
	}
}
