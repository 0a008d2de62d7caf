/*
 * Decides whether one data item, given as a property-name-to-value map, passes every enabled
 * condition; an empty filter passes everything.
 */
using System.Collections.Generic;

namespace Burst_Analyzer.DataModel
{
	public class Filter : List<FilterCondition>
	{
		public Filter()
		{
		}

		public bool Execute(Dictionary<string, object> item)
		{
			object value;
			double? numericValue;

			numericValue = null;
			bool check = true;

			foreach (FilterCondition condition in this)
			{
				// If statement: No valid property found - skip condition
				if (condition.PropertyName != null && condition.PropertyName != string.Empty && condition.Enabled)
				{
					numericValue = null;
					if (item.TryGetValue(condition.PropertyName, out value))
					{
						// Only boxed double or int values count as numbers, and an int is widened
						// to double; any other type, or a missing key, rejects the item at once.
						numericValue = value as double? ?? value as int?;
					}
					if (numericValue != null)
					{
						// A null bound compares false, so it leaves that side open; bounds are
						// inclusive, so with Min 2 and Max 5 a value of 5 passes.
						if (!(numericValue > condition.ThresholdMax) && !(numericValue < condition.ThresholdMin))
						{
							continue;
						}
						check = false;
					}
					else
					{
						check = false;
						return check;
					}
				}
			}

			return check;

		}
	}
}
