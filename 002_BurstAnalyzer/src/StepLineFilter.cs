/*
 * Turns a polyline into a staircase by inserting a corner point between each consecutive pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Research.DynamicDataDisplay.Charts.Filters;
using System.Windows;


namespace Burst_Analyzer
{
    class StepLineFilter : PointsFilterBase
    {
        public override List<Point> Filter(List<Point> points)
        {
            int count = points.Count;
            List<Point> result = new List<Point>(Math.Max(0, (count - 1) * 2));

            for (int i = 0; i < count-1 ; i++)
            {
                result.Add(points[i]);
                // Points (0,1),(1,3) become (0,1),(1,1),(1,3): horizontal first, then vertical.
                result.Add(new Point(points[i + 1].X, points[i].Y));
            }
            if (count > 0)
                result.Add(points[count - 1]);

            return result;
        }
    }
}
