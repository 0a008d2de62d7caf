/*
 * Maps a cursor mode to a status text and a cursor shape for data binding. The constructor caches
 * seven cursors taken from TextBlock resources of the application's main window. Setting
 * CursorMode picks the text and cached cursor for that mode and raises change notifications for
 * both derived properties, which bound controls then follow. Until CursorMode is first assigned,
 * CursorModeText and CurrentCursor stay null.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace Burst_Analyzer
{
    public class CursorHandling : INotifyPropertyChanged
    {
        #region Fields

        public enum CursorModes
        {
            Standard,
            Burst,
            Step,
            StdResizeLeft,
            StdResizeRight,
            Resizing,
            StdZoom,
            Zooming,
            StdAutoBurst
        }

        /// <summary>
        /// Cursors are read once in the constructor and reused, so several modes can share one
        /// instance; for example, Burst and Step both show CursorAddingItem.
        /// </summary>
        private Cursor CursorStdAddItem;
        private Cursor CursorAddingItem;
        private Cursor CursorStdResizeItem;
        private Cursor CursorResizingItem;
        private Cursor CursorStdZoomHor;
        private Cursor CursorZoomingHor;
        private Cursor CursorStdAddAutoBurst;

        private CursorModes _cursorMode;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Must run after Application.Current.MainWindow exists and holds all seven keys. A missing
        /// key yields a null resource and a NullReferenceException at .Cursor, and a resource that
        /// is not a TextBlock throws InvalidCastException.
        /// </summary>
        public CursorHandling()
        {
            CursorStdAddItem = ((TextBlock)Application.Current.MainWindow.Resources["CursorStdAddItem"]).Cursor;
            CursorAddingItem = ((TextBlock)Application.Current.MainWindow.Resources["CursorAddingItem"]).Cursor;
            CursorStdResizeItem = ((TextBlock)Application.Current.MainWindow.Resources["CursorStdResizeItem"]).Cursor;
            CursorResizingItem = ((TextBlock)Application.Current.MainWindow.Resources["CursorResizingItem"]).Cursor;
            CursorStdZoomHor = ((TextBlock)Application.Current.MainWindow.Resources["CursorStdZoomHor"]).Cursor;
            CursorZoomingHor = ((TextBlock)Application.Current.MainWindow.Resources["CursorZoomingHor"]).Cursor;
            CursorStdAddAutoBurst = ((TextBlock)Application.Current.MainWindow.Resources["CursorStdAddAutoBurst"]).Cursor;
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Occurs, when a property used for databinding is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Both are set only through the CursorMode setter, so they always match the last mode
        /// assigned.
        /// </summary>
        public string CursorModeText { get; private set; }
        public Cursor CurrentCursor { get; private set; }
        public CursorModes CursorMode
        {
            get { return _cursorMode; }
            // The backing field is written first so handlers that read CursorMode see the new
            // value; both notifications are raised even when the assigned value equals the old
            // one.
            set
            {
                _cursorMode = value;
                switch (_cursorMode)
                {
                    case CursorModes.Standard:
                        CursorModeText = "Add Item";
                        CurrentCursor = CursorStdAddItem;
                        break;
                    case CursorModes.Burst:
                        CursorModeText = "Add Burst";
                        CurrentCursor = CursorAddingItem;
                        break;
                    case CursorModes.Step:
                        CursorModeText = "Add Step";
                        CurrentCursor = CursorAddingItem;
                        break;
                    // Both resize directions share one text and one cursor; only CursorMode itself
                    // tells them apart.
                    case CursorModes.StdResizeLeft:
                    case CursorModes.StdResizeRight:
                        CursorModeText = "Resize Item";
                        CurrentCursor = CursorStdResizeItem;
                        break;
                    case CursorModes.Resizing:
                        CursorModeText = "Resizing...";
                        CurrentCursor = CursorResizingItem;
                        break;
                    case CursorModes.StdZoom:
                        CursorModeText = "Zoom";
                        CurrentCursor = CursorStdZoomHor;
                        break;
                    case CursorModes.Zooming:
                        CursorModeText = "Zooming...";
                        CurrentCursor = CursorZoomingHor;
                        break;
                    case CursorModes.StdAutoBurst:
                        CursorModeText = "Auto Add Burst";
                        CurrentCursor = CursorStdAddAutoBurst;
                        break;
                }
                OnPropertyChanged("CursorModeText");
                OnPropertyChanged("CurrentCursor");
            }
        }
        #endregion Properties

        #region Methods

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion Methods
    }
}
