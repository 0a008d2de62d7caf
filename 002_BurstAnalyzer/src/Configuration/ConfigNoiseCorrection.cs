/*
 * Holds the noise-correction settings: an on/off switch, per-trace offset and scale lists, and a
 * square crosstalk table stored in one flat list. The lists start empty and are filled with
 * neutral values by InitStandard. Each property raises PropertyChanged when it is set, and the
 * BindingLists report changes to their items.
 */
using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
    public class ConfigNoiseCorrection : INotifyPropertyChanged
    {
        bool enabled;
        BindingList<double> offset;
        BindingList<double> scale;
        BindingList<double> crosstalk;

        /// <summary>
        /// Correction starts disabled, with empty lists, until InitStandard fills them.
        /// </summary>
        public ConfigNoiseCorrection()
        {
            Enabled = false;
            Offset = new BindingList<double>();
            Scale = new BindingList<double>();
            Crosstalk = new BindingList<double>();
        }

        /// <summary>
        /// Fills each list with neutral values sized from Const.TimeTraceCountMax (N): N offsets of
        /// 0, N scales of 1 and N×N crosstalk entries of 0, e.g. N = 2 gives 2, 2 and 4 entries.
        /// </summary>
        public void InitStandard()
        {
            // Clearing first makes repeated calls give the same sizes instead of adding more
            // entries.
            Offset.Clear();
            Scale.Clear();
            Crosstalk.Clear();
            for (int i = 0; i < Const.TimeTraceCountMax; i++)
            {
                Offset.Add(0.0);
                Scale.Add(1.0);
                // The inner loop adds N crosstalk entries for each trace, so the flat list ends up
                // with N×N entries.
                for (int j = 0; j < Const.TimeTraceCountMax; j++)
                {
                    Crosstalk.Add(0.0);
                }
            }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public BindingList<double> Offset
        {
            get { return offset; }
            set 
            { 
                offset = value;
                OnPropertyChanged("Offset");
            }
        }
        public BindingList<double> Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                OnPropertyChanged("Scale");
            }
        }
        public BindingList<double> Crosstalk
        {
            get { return crosstalk; }
            set
            {
                crosstalk = value;
                OnPropertyChanged("Crosstalk");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
