// Stand-in for DynamicDataDisplay (D3): data sources that turn data items into points through
// their X and Y mappings.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        /// <summary>
        /// Sets in points[i] the coordinates this source maps from its item i, adding points (0, 0)
        /// where the list is shorter, and returns the number of points the source gives.
        /// </summary>
        int ApplyMappings(List<Point> points);
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        readonly IEnumerable<T> data;
        Func<T, double> xMapping;
        Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data;
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
        }

        public int ApplyMappings(List<Point> points)
        {
            int i = 0;
            foreach (T item in data)
            {
                if (i == points.Count)
                    points.Add(new Point());
                Point point = points[i];
                if (xMapping != null)
                    point.X = xMapping(item);
                if (yMapping != null)
                    point.Y = yMapping(item);
                points[i++] = point;
            }
            return i;
        }
    }

    /// <summary>Points whose coordinates come from several sources; it ends with the shortest source.</summary>
    public class CompositeDataSource : IPointDataSource
    {
        readonly IPointDataSource[] dataSources;

        public CompositeDataSource(params IPointDataSource[] dataSources)
        {
            this.dataSources = dataSources;
        }

        public int ApplyMappings(List<Point> points)
        {
            int count = int.MaxValue;
            foreach (IPointDataSource source in dataSources)
                count = Math.Min(count, source.ApplyMappings(points));
            if (count < points.Count)
                points.RemoveRange(count, points.Count - count);
            return points.Count;
        }
    }
}
