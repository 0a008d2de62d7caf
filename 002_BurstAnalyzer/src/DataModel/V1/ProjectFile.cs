/*
 * Holds one file's entry in a project: names, file type, time base in nanoseconds, comment and its
 * list of bursts.
 */
using System.Collections.Generic;

namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectFile
	{
		public string Name { get; set; }

		public string FileName { get; set; }

		public FileTypes FileType { get; set; }

		public double TimeBase_ns { get; set; }

		public string Comment { get; set; }

		public List<ProjectBurst> Bursts { get; set; }

		/// <summary>
		/// Leaves FileName null and TimeBase_ns zero; the other members start empty or as
		/// FileTypes.None.
		/// </summary>
		public ProjectFile()
		{
			this.Bursts = new List<ProjectBurst>();
			this.Name = string.Empty;
			this.FileType = FileTypes.None;
			this.Comment = string.Empty;
		}
	}
}
