/*
 * Holds the bindable list of auxiliary function definitions and can reset it to the standard set.
 * The list is a BindingList, so adding and removing entries notify bound views through
 * ListChanged, while replacing the whole list raises PropertyChanged for Items.
 */
using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
    public class AuxiliaryFunctionList : INotifyPropertyChanged
    {
        private BindingList<AuxiliaryFunctionDef> items;
        public AuxiliaryFunctionList()
        {
            // Goes through the property, so the list exists before InitStandard or any binding
            // uses it.
            Items = new BindingList<AuxiliaryFunctionDef>();
        }

        /// <summary>
        /// Replaces the current contents of the list in place with exactly one definition, a
        /// proximity factor I2/(I1+I2) whose y-range is fixed to 0 to 1.
        /// </summary>
        public void InitStandard()
        {
            this.items.Clear();

            this.items.Add(new AuxiliaryFunctionDef()
            {
                Name = "Proximity Factor",
                FunctionString = "I2/(I1+I2)",
                YminFixed = true,
                YminValue = 0,
                YmaxFixed = true,
                YmaxValue = 1
            });
        }

        /// <summary>
        /// Replacing the list raises PropertyChanged, and InitStandard then works on the new list.
        /// </summary>
        public BindingList<AuxiliaryFunctionDef> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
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
