/*
 * Presents a two-dimensional histogram of one filtered data set. It counts enabled items into a
 * grid of bins by two chosen numeric properties and renders the counts as a grayscale bitmap. All
 * axis, bin and property settings live in one HistogramData2D object, which the base class also
 * reaches through the _histogramData override, so setters here and base members work on the same
 * state. Calculate rebuilds the counts, the VisibleRect that frames the bitmap in data
 * coordinates, and the image. It runs lazily on the first read of Data, through UpdateCommand, or
 * through ApplySettingsCommand after that command copies values from the settings view model.
 * ScatterData offers the same items as raw points, and SaveAscii exports the last computed counts
 * as text.
 */
namespace Burst_Analyzer.Project.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Burst_Analyzer.DataModel.Histogram;
    using System.Windows.Input;
    using System.Windows;
    using System.Xml.Serialization;

    using Microsoft.Research.DynamicDataDisplay.DataSources;
    using Burst_Analyzer.Utilities;


    public class Histogram2DViewModel : HistogramViewModelBase
    {
        #region Fields

        /// <summary>
        /// Data-space rectangle the bitmap covers, set by Calculate to reach the outer edges of the
        /// first and last bins.
        /// </summary>
        private Rect _visibleRect;
        /// <summary>
        /// Bin counts in row-major order with NoOfBinsX per row; row 0 holds the highest Y bins, so
        /// the array matches bitmap rows from top to bottom.
        /// </summary>
        private long[] _data;
        /// <summary>
        /// Cached grayscale rendering of _data; it stays null until the first Calculate, which the
        /// Data getter uses as its trigger.
        /// </summary>
        private WriteableBitmap _dataImage;
        /// <summary>
        /// Settings view model whose HistogramData is copied into this histogram by
        /// ApplySettingsCommand and whose Error gates both commands.
        /// </summary>
        private HistogramSettings2DViewModel _settingsVM;
        private RelayCommand _updateCommand;  
        private RelayCommand _applySettingsCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Hands the 2D object to the base class, so base members and this class read and write the
        /// same settings.
        /// </summary>
        protected override DataModel.Histogram.HistogramData _histogramData { get { return _histogramData2D; } }
        
        private HistogramData2D _histogramData2D { get; set; }

        public override string DisplayName
        {
            // Yields for example "2D:Set A:Width vs. Height", built from the data set's name and
            // both property names.
            get { return "2D:" + this.FilteredList.DisplayName + ":" + this._histogramData.XPropertyName + " vs. " + this._histogramData2D.YPropertyName; }
            set
            {
                base.DisplayName = value;
            }
        }

        public string XAxisLabel
        {
            get
            {
                // A label set explicitly wins; an empty one falls back to the unit text
                // Utils.Units holds for the X property name, or to empty when there is no property
                // or no entry.
                if (string.IsNullOrEmpty(this._histogramData.XAxisLabel))
                {
                    if (this._histogramData.XPropertyName == null)
                        return string.Empty;

                    string label;

                    if (!Utils.Units.TryGetValue(this._histogramData.XPropertyName, out label))
                        return string.Empty;

                    return label;
                }

                return this._histogramData.XAxisLabel;

            }
            set
            {
                if (this._histogramData.XAxisLabel == value)
                    return;

                this._histogramData.XAxisLabel = value;

                this.OnPropertyChanged("XAxisLabel");
            }
        }

        public string YAxisLabel
        {
            get
            {
                // Unlike the X label, no unit lookup is done, so an unset Y label reads as empty.
                if (string.IsNullOrEmpty(this._histogramData.YAxisLabel))
                    return string.Empty;

                return this._histogramData.YAxisLabel;

            }
            set
            {
                if (this._histogramData.YAxisLabel == value)
                    return;

                this._histogramData.YAxisLabel = value;

                this.OnPropertyChanged("YAxisLabel");
            }
        }

        public Range YAxisRange
        {
            get { return this._histogramData.YAxisRange; }
            set
            {
                if (this._histogramData.YAxisRange != value)
                {
                    this._histogramData.YAxisRange = value;

                    this.OnPropertyChanged("YAxisRange");
                }
            }
        }

        public Range XAxisRange
        {
            get { return this._histogramData.XAxisRange; }
            set
            {
                if (this._histogramData.XAxisRange != value)
                {
                    this._histogramData.XAxisRange = value;

                    this.OnPropertyChanged("XAxisRange");
                }
            }
        }

        public HistogramSettings2DViewModel Settings { get { return this._settingsVM; } }

        public string XPropertyName
        {
            get { return this._histogramData.XPropertyName; }
            set
            {
                if (this._histogramData.XPropertyName == value)
                    return;

                this._histogramData.XPropertyName = value;
                // Clearing the stored label makes the XAxisLabel getter fall back to the unit text
                // of the new property, hence the XAxisLabel notification.
                this._histogramData.XAxisLabel = string.Empty;

                this.OnPropertyChanged("XAxisLabel");
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("XPropertyName");
            }
        }  

        public string YPropertyName
        {
            get { return this._histogramData2D.YPropertyName; }
            set
            {
                if (this._histogramData2D.YPropertyName == value)
                    return;

                this._histogramData2D.YPropertyName = value;
                // Because YAxisLabel has no fallback, the label reads empty after a property
                // change until it is set again.
                this._histogramData.YAxisLabel = string.Empty;

                this.OnPropertyChanged("YAxisLabel");
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("YPropertyName");
            }
        }  

        public Rect VisibleRect
        {
            get { return this._visibleRect; }
            // Only Calculate sets this, and the equality check keeps repeated identical ranges
            // from raising notifications.
            private set
            {
                if (this._visibleRect != value)
                {
                    this._visibleRect = value;
                    this.OnPropertyChanged("VisibleRect");
                }
            }
        }

        /// <summary>
        /// Built anew on every read from the current items, independently of the binned counts in
        /// _data.
        /// </summary>
        public CompositeDataSource ScatterData
        {
            get
            {
                // Keeps enabled items that hold both the X and the Y property.
                var datas = this._filteredDataSet.Items.Where(item => item.IsEnabled)
                    .SelectMany(item => item.Data, (item, prop) => new { item = item, prop = prop })
                    .Where(e => e.item.Data.Keys.Contains(_histogramData2D.XPropertyName))
                    .Where(e => e.item.Data.Keys.Contains(_histogramData2D.YPropertyName))
                    .Select(e => e.item);

                // xs and ys apply the same filter, requiring both values to be boxed doubles, so
                // the two lists stay paired index by index; other numeric types are left out here
                // although Calculate accepts any IConvertible.
                var xs = datas.Where(item => item.Data[this._histogramData2D.XPropertyName] is double?)
                    .Where(item => item.Data[this._histogramData2D.YPropertyName] is double?)
                    .Select(item => (double)item.Data[this._histogramData2D.XPropertyName])
                    .ToList();

                var ys = datas.Where(item => item.Data[this._histogramData2D.XPropertyName] is double?)
                    .Where(item => item.Data[this._histogramData2D.YPropertyName] is double?)
                    .Select(item => (double)item.Data[this._histogramData2D.YPropertyName])
                    .ToList();


                // One source maps its values to X and the other to Y; the CompositeDataSource
                // combines them into points.
                var xsource = new EnumerableDataSource<double>(xs);
                var ysource = new EnumerableDataSource<double>(ys);

                xsource.SetXMapping(x => x );
                ysource.SetYMapping(y => y);

                return new CompositeDataSource(new IPointDataSource[] { xsource, ysource});
            }
            set { }
        }

        public WriteableBitmap Data
        {
            get
            {
                // Lazy first calculation, so a view binding to Data gets an image without calling
                // Calculate first.
                if (this._dataImage == null)
                    this.Calculate();

                return this._dataImage;
            }
        }

        #endregion

        #region Commands

        public ICommand UpdateCommand
        {
            get
            {
                if (this._updateCommand == null)
                    this._updateCommand = new RelayCommand(
                        param => this.Calculate(),
                        param => { if (!string.IsNullOrEmpty(this._settingsVM.Error)) return false; return true;});

                return this._updateCommand;
            }
        }

        public ICommand ApplySettingsCommand
        {
            get
            {
                if (this._applySettingsCommand == null)
                    this._applySettingsCommand = new RelayCommand(
                        param =>
                        {
                            // Copies each setting across; the casts for the Y fields mean
                            // Settings.HistogramData must be a HistogramData2D.
                            this._histogramData2D.DataSetIndex = this.Settings.HistogramData.DataSetIndex;
                            this._histogramData2D.NoOfBinsX = this.Settings.HistogramData.NoOfBinsX;
                            this._histogramData2D.NoOfBinsY = ((HistogramData2D)this.Settings.HistogramData).NoOfBinsY;
                            this._histogramData2D.Title = this.Settings.HistogramData.Title;
                            this._histogramData2D.XPropertyName = this.Settings.HistogramData.XPropertyName;
                            this._histogramData2D.YPropertyName = ((HistogramData2D)this.Settings.HistogramData).YPropertyName;
                            this._histogramData2D.XAxisRange = this.Settings.HistogramData.XAxisRange;
                            this._histogramData2D.YAxisRange = ((HistogramData2D)this.Settings.HistogramData).YAxisRange;
   
                            // Calculate runs before the notifications below, so bindings that
                            // refresh already see counts and VisibleRect for the new settings.
                            this.Calculate();

                            this.OnPropertyChanged("DisplayName");
                            this.OnPropertyChanged("XAxisRange");
                            this.OnPropertyChanged("YAxisRange");
                            this.OnPropertyChanged("XPropertyName");
                            this.OnPropertyChanged("YPropertyName");
                            this.OnPropertyChanged("XAxisLabel");
                            this.OnPropertyChanged("YAxisLabel");
                            this.OnPropertyChanged("VisibleRect");
                        },
                        x => { if (!string.IsNullOrEmpty(this.Settings.Error)) return false; return true; });

                return this._applySettingsCommand;
            }
        }

        #endregion

        #region Methods

        public override void Calculate() 
        {
            // A fresh zeroed array each run, so counts never accumulate across calls.
            this._data = new long[this._histogramData2D.NoOfBinsX * this._histogramData2D.NoOfBinsY];

            var datas = this._filteredDataSet.Items.Where(dataItem => dataItem.IsEnabled)
                                                   .Where(dataItem => dataItem.Data.Keys.Contains(this._histogramData2D.XPropertyName))
                                                   .Where(dataItem => dataItem.Data.Keys.Contains(this._histogramData2D.YPropertyName))
                                                   .Select(dataItem => dataItem.Data);

            // Bins are centred on Low, Low+dx, ..., High, so N bins span N-1 steps; for example
            // Low 0, High 10 and 11 bins give dx 1 and centres 0 through 10.
            double dx = (double)(this._histogramData2D.XAxisRange.High - this._histogramData2D.XAxisRange.Low) / (this._histogramData2D.NoOfBinsX - 1);
            double dy = (double)(this._histogramData2D.YAxisRange.High - this._histogramData2D.YAxisRange.Low) / (this._histogramData2D.NoOfBinsY - 1);

            // The rectangle extends half a bin past each end so the outer bins show at full width;
            // in the example above X runs from -0.5 to 10.5.
            Point topleft = new Point((double)this._histogramData2D.XAxisRange.Low - dx / 2, (double)this._histogramData2D.YAxisRange.Low - dy / 2);
            this.VisibleRect = new Rect(topleft, new Point((double)this._histogramData2D.XAxisRange.High + dx / 2, (double)this._histogramData2D.YAxisRange.High + dy / 2));

            foreach (var properties in datas)
            {
                if (properties[this._histogramData2D.XPropertyName] is IConvertible && properties[this._histogramData2D.YPropertyName] is IConvertible)
                {
                    var point = new Point(((IConvertible)properties[this._histogramData2D.XPropertyName]).ToDouble(null), ((IConvertible)properties[this._histogramData2D.YPropertyName]).ToDouble(null));

                    // The divisor equals dx*NoOfBinsX, so this reduces to (value-Low+dx/2)/dx; in
                    // the example 2.4 gives 2.9 and bin 2, while 2.6 gives 3.1 and bin 3, the
                    // nearest centre in each case.
                    double x = (double)(((point.X - this._histogramData2D.XAxisRange.Low) + dx / 2) * this._histogramData2D.NoOfBinsX /
                            (this._histogramData2D.XAxisRange.High - this._histogramData2D.XAxisRange.Low + dx));

                    double y = (double)(((point.Y - this._histogramData2D.YAxisRange.Low) + dy / 2) * this._histogramData2D.NoOfBinsY /
                               (this._histogramData2D.YAxisRange.High - this._histogramData2D.YAxisRange.Low + dy));

                    var xbin = (long)x;
                    var ybin = (long)y;

                    // Points beyond the grid are dropped; the row index NoOfBinsY-1-ybin flips Y
                    // so the highest bin lands in row 0, the top of the bitmap, e.g. with 11 Y
                    // bins ybin 10 goes to row 0.
                    if (xbin >= 0 && xbin < this._histogramData2D.NoOfBinsX && ybin >= 0 && ybin < this._histogramData2D.NoOfBinsY)
                        this._data[this._histogramData2D.NoOfBinsX * (this._histogramData2D.NoOfBinsY - 1 - ybin) + xbin]++;
                }
            }

            this.convertDataToImage();

            // Calculate replaces _dataImage with a new bitmap, so the notification makes bindings
            // fetch the new object.
            this.OnPropertyChanged("Data");
        }

        private void convertDataToImage()
        {
            // Gray8 uses one byte per pixel, and each bin becomes exactly one pixel.
            this._dataImage = new WriteableBitmap(this._histogramData2D.NoOfBinsX, this._histogramData2D.NoOfBinsY, 1, 1, System.Windows.Media.PixelFormats.Gray8, null);

            var maxValue = (double)this._data.Max();

            // An all-empty histogram would divide by zero; with 1 instead, every pixel comes out
            // 255, white.
            if (maxValue == 0)
                maxValue = 1;

            var pix = new byte[this._data.Length];

            for (int index = 0; index < this._data.Length; index++)
                pix[index] = (byte)((255 - (this._data[index] * 255) / maxValue));

            // The stride is NoOfBinsX bytes because each Gray8 pixel is one byte and pix rows are
            // packed without padding.
            this._dataImage.WritePixels(new Int32Rect(0, 0, this._histogramData2D.NoOfBinsX, this._histogramData2D.NoOfBinsY), pix, this._histogramData2D.NoOfBinsX, 0);
        }

        public IList<string> SaveAscii()
        {
            List<string> text = new List<string>();
            // Exports only when the array size matches the settings view model's bin counts,
            // otherwise it returns an empty list; lines follow _data order, so the first line is
            // the highest Y row, with each count followed by a tab in invariant culture.
            if (this._data.Count() == this.Settings.NoOfBinsX * this.Settings.NoOfBinsY)
                for (int y = 0; y < this.Settings.NoOfBinsY; y++)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int x = 0; x < this.Settings.NoOfBinsX; x++)
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0}\t", this._data[y * this.Settings.NoOfBinsX + x]);
                    text.Add(sb.ToString());
                }

            return text;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="histogramData">histogram settings and data.</param>
        /// <param name="filteredDataSets">entire data sets.</param>
        /// <param name="repository">histogram repository.</param>
        public Histogram2DViewModel(HistogramData2D histogramData, IEnumerable<FilteredDataSetViewModel> filteredDataSets, IList<DataModel.Histogram.HistogramData> repository)
        {
            // The repository is checked and stored before the other two arguments are validated.
            if (repository == null)
                throw new ArgumentNullException("Histogram repository does not exist");

            this._histogramRepository = repository;

            if (histogramData == null)
                throw new ArgumentNullException("HistogramData");

            if (filteredDataSets == null)
                throw new ArgumentNullException("FilteredDataSetViewModel");

            this._histogramData2D = histogramData;

            // Picks the data set by the stored DataSetIndex; ElementAt throws if the index lies
            // past the end of the sequence.
            this._filteredDataSet = filteredDataSets.ElementAt(this._histogramData.DataSetIndex);

            // The settings view model gets the same HistogramData2D and the full sequence of data
            // sets.
            this._settingsVM = new HistogramSettings2DViewModel(this._histogramData2D, filteredDataSets);

            this.RequestClose += this.HistogramViewModel_RequestClose;
        }


        #endregion
    }
}
