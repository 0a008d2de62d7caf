/*
 * Base for named tree nodes; Name starts empty and the Items child list starts null, not empty.
 */
using System.Collections.Generic;

namespace Burst_Analyzer.DataModel
{
	public abstract class ProjectTreeItem
	{
		public string Name { get; set; }

		public List<ProjectTreeItem> Items { get; set; }

		public ProjectTreeItem()
		{
			Name = string.Empty;
			Items = null;
		}
	}
}
