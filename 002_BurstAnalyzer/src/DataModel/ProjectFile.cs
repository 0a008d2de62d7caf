/*
 * Describes one data file in the project tree: its path, its file type, a time base in ns and a
 * comment.
 */
using Burst_Analyzer.DataModel.V1;

namespace Burst_Analyzer.DataModel
{
    public class ProjectFile : ProjectTreeItem
    {
        public string FileName { get; set; }
        public FileTypes FileType { get; set; }
        public double TimeBase_ns { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Use of this constructor is recommended
        /// </summary>
        public ProjectFile(string filename, FileTypes fileType) : this()
        {
            this.FileName = filename;
            this.FileType = fileType;
        }

        /// <summary>
        /// Sets the display name to File and uses empty strings rather than nulls, leaving
        /// TimeBase_ns at 0; the two-argument constructor runs this first, then overwrites path and
        /// type.
        /// </summary>
        public ProjectFile()
        {
            this.Name = "File";
            this.FileName = string.Empty;
            this.FileType = FileTypes.None;
            this.Comment = string.Empty;
        }
    }
}
