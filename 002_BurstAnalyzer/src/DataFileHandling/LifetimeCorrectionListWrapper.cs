/*
 * Builds a view-side list with one LifetimeCorrectionDefWrapper per entry of a
 * LifetimeCorrectionList, in the same order and sharing each definition object, so offsets edited
 * through a wrapper change the configuration itself.
 */
using System.ComponentModel;

using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.DataFileHandling
{
    public class LifetimeCorrectionListWrapper : INotifyPropertyChanged
    {
        BindingList<LifetimeCorrectionDefWrapper> items;
        
        public LifetimeCorrectionListWrapper(LifetimeCorrectionList lcl)
        {
            // A null list leaves Items null; otherwise the wrappers are a snapshot, and entries
            // later added to or removed from lcl.Items are not mirrored.
            if (lcl != null)
            {
                this.items = new BindingList<LifetimeCorrectionDefWrapper>();
                foreach (var item in lcl.Items)
                {
                    this.items.Add(new LifetimeCorrectionDefWrapper(item));
                }
            }
        }

        public BindingList<LifetimeCorrectionDefWrapper> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        // Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

}
}
