/*
 * Keeps the editable list of lifetime offsets, one LifetimeCorrectionDef per entry; the list
 * starts empty until InitStandard fills it.
 */
using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
    public class LifetimeCorrectionList : INotifyPropertyChanged
    {
        BindingList<LifetimeCorrectionDef> items;

        public LifetimeCorrectionList()
        {
            this.Items = new BindingList<LifetimeCorrectionDef>();
        }

        /// <summary>
        /// Clears first and then adds Const.TimeTraceCountMax zero-offset entries, so repeated
        /// calls never grow the list past that count; if Items has been set to null this throws.
        /// </summary>
        public void InitStandard()
        {
            items.Clear();
            for (int i = 0; i < Const.TimeTraceCountMax; i++)
            {
                items.Add(new LifetimeCorrectionDef());
            }
        }

        public BindingList<LifetimeCorrectionDef> Items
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
