/*
 * Plain value record of one named, grouped, per-channel number, with no change notification.
 */
namespace Burst_Analyzer.DataModel
{
    public class ProjectProperty
    {
        public string Group { get; set; }
        public string Name { get; set; }
        public int Channel { get; set; }
        public double Value { get; set; }

        public ProjectProperty()
        {
        }
    }
}
