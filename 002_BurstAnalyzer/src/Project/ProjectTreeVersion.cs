/*
 * Shares the Project root element with ProjectTree, so deserialising a project file as this type
 * reads only FileVersion.
 */
using System.Xml.Serialization;

namespace Burst_Analyzer.Project
{
    [XmlRoot("Project")]
    public class ProjectTreeVersion
    {
        public int FileVersion { get; set; }
    }
}
