/*
 * Turns one burst or step tree node into a flat row of named values for display and filtering. The
 * constructor and ItemChanged both go through RebuildProperties, which picks a FillProperties
 * overload by node type. That overload stores the node, clears Data and refills it. IsEnabled is
 * set from outside and starts as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Burst_Analyzer.Project
{
	public class FilteredProjectItemViewModel : ViewModelBase
	{
		bool _isEnabled;
        object _groupKey;

		/// <summary>
		/// Set only inside FillProperties, so for a node that is neither a burst nor a step it
		/// stays null, and Name and IsSelected then throw.
		/// </summary>
		ProjectTreeItemViewModel _projectItemTreeViewModel;

        Dictionary<string, object> _data;

        public FilteredProjectItemViewModel(ProjectTreeItemViewModel item, object groupKey)
		{
            _data = new Dictionary<string, object>();
            
			_isEnabled = true;
            _groupKey = groupKey;
            RebuildProperties(item);
		}

        #region Properties

        public string Name{get { return _projectItemTreeViewModel.DisplayName; }}
        public Dictionary<string, object> Data { get { return _data; } }
        public object GroupKey { get { return _groupKey; } }
        public string[] GetColumnNames { get { return _data.Keys.ToArray(); } }
        
        public bool IsEnabled
		{ 
			get { return _isEnabled; }
			set 
			{ 
				if (value != _isEnabled)
				{
					_isEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}
		public bool IsSelected
		{
			get { return _projectItemTreeViewModel.IsSelected; }
			set { _projectItemTreeViewModel.IsSelected = value; }
		}
        #endregion

        /// <summary>
        /// "IsSelected" only forwards the notification. Any other name, including an empty one,
        /// rebuilds Data and raises "Data". A null name throws.
        /// </summary>
        public void ItemChanged(string propertyName)
        {
            if (propertyName.Equals("IsSelected"))
            {
                OnPropertyChanged(propertyName);
                return;
            }
            RebuildProperties(_projectItemTreeViewModel);
            OnPropertyChanged("Data");
        }

        void RebuildProperties(ProjectTreeItemViewModel item)
        {
            if (item is ProjectBurstViewModel)
                FillProperties((ProjectBurstViewModel)item);
            if (item is ProjectStepViewModel)
                FillProperties((ProjectStepViewModel)item);
        }

        /// <summary>
        /// Fixed keys come first, followed only by visible properties. A generated key that repeats
        /// an existing one makes Dictionary.Add throw.
        /// </summary>
        void FillProperties(ProjectBurstViewModel item)
        {
            _projectItemTreeViewModel = item;

            _data.Clear();
            _data.Add("Start", item.Start);
            _data.Add("Width", item.Width);
            _data.Add("Steps", item.ItemsCount);
			var pl = from p in item.PropItems.Values
					 where p.Visible
					 select p;
            foreach (var p in pl)
                _data.Add(GenerateKey(p), p.Value);

        }
        /// <summary>
        /// Takes every property regardless of visibility, then copies the parent burst's values
        /// under keys prefixed with the burst's Name and a dot.
        /// </summary>
        void FillProperties(ProjectStepViewModel item)
        {
            _projectItemTreeViewModel = item;

            _data.Clear();
            _data.Add("Start", item.Start);
            _data.Add("Width", item.Width);
			foreach (var p in item.PropItems.Values)
				_data.Add(GenerateKey(p), p.Value); 

            var parentItem = item.Parent as ProjectBurstViewModel;
            if (parentItem != null)
            {
                _data.Add(parentItem.Name + ".Start", parentItem.Start);
                _data.Add(parentItem.Name + ".Width", parentItem.Width);
                _data.Add(parentItem.Name + ".Steps", item.Parent.ItemsCount);

				foreach (var p in parentItem.PropItems.Values)
				{
					_data.Add(parentItem.Name + "." + GenerateKey(p), p.Value);
				}
            }
        }

		/// <summary>
		/// Key format is Group, a dot, Name, and then Channel plus one. For example, with Group
		/// "A", Name "B" and a numeric Channel of 0, the key is "A.B1".
		/// </summary>
		string GenerateKey(ProjectPropertyViewModel prop)
		{
            return String.Format("{0}.{1}{2}", prop.Group, prop.Name, prop.Channel + 1);
		}
	}
}
