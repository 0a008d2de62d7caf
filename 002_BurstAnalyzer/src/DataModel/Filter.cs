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
			double? nullable;

			nullable = null;
			bool check = true;

			foreach (FilterCondition condition in this)
			{
				// If statement: No valid property found - skip condition
				if (condition.PropertyName != null && condition.PropertyName != string.Empty && condition.Enabled)
				{
					nullable = null;
					bool success = item.TryGetValue(condition.PropertyName, out value);
					if (success)
					{
						nullable = value as double? ?? value as int?;
					}
					if (nullable != null)
					{
						if (!(nullable > condition.ThresholdMax) && !(nullable < condition.ThresholdMin))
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
