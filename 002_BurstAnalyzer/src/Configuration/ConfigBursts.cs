/*
 * Holds the burst detection settings: four width values, a count limit and eight threshold groups.
 * Each group is a MultiLevel, which holds a Logic value and a list of MultiLevelItem entries, each
 * an on/off flag with a level. The constructor sets numeric defaults and empty groups, and
 * InitStandard then gives every group four disabled items. All three classes raise PropertyChanged
 * from their setters.
 */
namespace Burst_Analyzer.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class ConfigBursts : INotifyPropertyChanged, System.ICloneable
    {
        #region Fields

        private double minWidth;
        private double maxWidth;
        private double darkWidth;
        private double equalizeWidth;
        private int maxCount;
        private MultiLevel minLevel;
        private MultiLevel flankLevel;
        private MultiLevel avgMin;
        private MultiLevel avgMax;
        private MultiLevel peakLevel;
        private MultiLevel peakWidth;
        private MultiLevel photMin;
        private MultiLevel photMax;

        #endregion

        #region Constructors

        /// <summary>
        /// Writes the group fields directly and sets only their Logic, so each group starts with an
        /// empty Items list until InitStandard runs.
        /// </summary>
        public ConfigBursts()
        {
            this.MinWidth = 10;
            this.MaxWidth = 1000;
            this.DarkWidth = 20;
            this.EqualizeWidth = 500;
            this.MaxCount = 1000;

            // MinLevel is the only group built with BoolAusw.And. The others get BoolAusw.Or,
            // replacing the And that the MultiLevel constructor sets first.
            this.minLevel = new MultiLevel() { Logic = BoolAusw.And };
            this.flankLevel = new MultiLevel() { Logic = BoolAusw.Or };
            this.avgMin = new MultiLevel() { Logic = BoolAusw.Or };
            this.avgMax = new MultiLevel() { Logic = BoolAusw.Or };
            this.peakLevel = new MultiLevel() { Logic = BoolAusw.Or };
            this.peakWidth = new MultiLevel() { Logic = BoolAusw.Or };
            this.photMin = new MultiLevel() { Logic = BoolAusw.Or };
            this.photMax = new MultiLevel() { Logic = BoolAusw.Or };
        }

        /// <summary>
        /// Adds four default items (Enabled false, Level 0) to each group without clearing them, so
        /// a second call leaves eight items per group.
        /// </summary>
        public void InitStandard()
        {
            for (int i = 0; i < Const.TimeTraceCountMax; i++)
            {
                this.MinLevel.Items.Add(new MultiLevelItem());
                this.FlankLevel.Items.Add(new MultiLevelItem());
                this.AvgMin.Items.Add(new MultiLevelItem());
                this.AvgMax.Items.Add(new MultiLevelItem());
                this.PeakLevel.Items.Add(new MultiLevelItem());
                this.PeakWidth.Items.Add(new MultiLevelItem());
                this.PhotMin.Items.Add(new MultiLevelItem());
                this.PhotMax.Items.Add(new MultiLevelItem());
            }
        }



        #endregion

        #region Properties


        /// <summary>
        /// Each numeric setter clamps at the bottom: MinWidth = -5 stores 0, and MaxCount = 0
        /// stores 1. Math.Max returns NaN when given NaN, so a NaN width is kept.
        /// </summary>
        public double MaxWidth { get { return this.maxWidth; } set { this.maxWidth = Math.Max(0, value); OnPropertyChanged("MaxWidth"); } }
        public double MinWidth { get { return this.minWidth; } set { this.minWidth = Math.Max(0, value); OnPropertyChanged("MinWidth"); } }
        public double DarkWidth { get { return this.darkWidth; } set { this.darkWidth = Math.Max(0, value); OnPropertyChanged("DarkWidth"); } }
        public double EqualizeWidth { get { return this.equalizeWidth; } set { this.equalizeWidth = Math.Max(0, value); OnPropertyChanged("EqualizeWidth"); } }
        public int MaxCount { get { return this.maxCount; } set { this.maxCount = Math.Max(1, value); OnPropertyChanged("MaxCount"); } }

        /// <summary>
        /// Replacing a group raises PropertyChanged here, but changes inside a group are reported
        /// only by that MultiLevel or its Items list.
        /// </summary>
        public MultiLevel MinLevel { get { return this.minLevel; } set { this.minLevel = value; OnPropertyChanged("MinLevel"); } }
        public MultiLevel FlankLevel { get { return this.flankLevel; } set { this.flankLevel = value; OnPropertyChanged("FlankLevel"); } }
        public MultiLevel AvgMin { get { return this.avgMin; } set { this.avgMin = value; OnPropertyChanged("AvgMin"); } }
        public MultiLevel AvgMax { get { return this.avgMax; } set { this.avgMax = value; OnPropertyChanged("AvgMax"); } }
        public MultiLevel PeakLevel { get { return this.peakLevel; } set { this.peakLevel = value; OnPropertyChanged("PeakLevel"); } }
        public MultiLevel PeakWidth { get { return this.peakWidth; } set { this.peakWidth = value; OnPropertyChanged("PeakWidth"); } }
        public MultiLevel PhotMin { get { return this.photMin; } set { this.photMin = value; OnPropertyChanged("PhotMin"); } }
        public MultiLevel PhotMax { get { return this.photMax; } set { this.photMax = value; OnPropertyChanged("PhotMax"); } }


        #endregion

        #region Methods


        /// <summary>
        /// The explicit ICloneable member forwards to the typed Clone, so callers going through the
        /// interface get the same shallow copy.
        /// </summary>
        object ICloneable.Clone() { return this.Clone(); }
        /// <summary>Returns a shallow clone of the ConfigBursts object. The MultiLevel objects are shared.</summary>
        /// <returns>Shallow clone of the ConfigBursts object. The MultiLevel objects are shared.</returns>
        public virtual ConfigBursts Clone()
        {
            // MemberwiseClone copies the numbers and the references to the MultiLevel objects, so
            // editing a group on the copy also edits the original. It also copies the
            // PropertyChanged delegate, so the copy notifies the original's subscribers. The as
            // cast cannot yield null here, because the runtime type is unchanged.
            return MemberwiseClone() as ConfigBursts; // returns Object!
        }

        #endregion

        #region INotifyPropertyChanged events

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #endregion

    }

    /// <summary>
    /// A single threshold group: Items lists its levels and Logic holds a BoolAusw value for the
    /// group.
    /// </summary>
    public class MultiLevel : INotifyPropertyChanged
    {
        #region Fields

        private BoolAusw logic;

        #endregion

        #region Constructors

        public MultiLevel()
        {
            // BindingList raises ListChanged on adds and removals. Because MultiLevelItem
            // implements INotifyPropertyChanged, it also raises ListChanged when an item's
            // property changes.
            this.Items = new BindingList<MultiLevelItem>();
            this.Logic = BoolAusw.And;
        }

        #endregion

        #region Properties


        /// <summary>
        /// The auto setter raises no PropertyChanged, so assigning a new Items list is not
        /// reported.
        /// </summary>
        public BindingList<MultiLevelItem> Items { get; set; }
        public BoolAusw Logic { get { return this.logic; } set { this.logic = value; OnPropertyChanged("Logic"); } }

        #endregion

        #region INotifyPropertyChanged events

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// A single threshold entry that starts disabled at level 0. Level is stored without clamping,
    /// so negative values are kept.
    /// </summary>
    public class MultiLevelItem : INotifyPropertyChanged
    {
        #region Fields

        private bool enabled;
        private double level;

        #endregion

        #region Constructors

        public MultiLevelItem()
        {
            this.Enabled = false;
            this.Level = 0;
        }

        #endregion

        #region Properties


        public bool Enabled { get { return this.enabled; } set { this.enabled = value; OnPropertyChanged("Enabled"); } }
        public double Level { get { return this.level; } set { this.level = value; OnPropertyChanged("Level"); } }

        #endregion

        #region INotifyPropertyChanged events

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #endregion

    }
}
