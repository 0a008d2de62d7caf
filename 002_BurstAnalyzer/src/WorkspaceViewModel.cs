namespace Burst_Analyzer
{
    #region Using Directives
    using System;
    using System.Windows.Input;
    #endregion

    /// <summary>
    /// Base view-model whose CloseCommand asks the parent view-model to close this instance.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        private RelayCommand _closeCommand;

        public bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                if (_canClose != value)
                {
                    _canClose = value;
                    OnPropertyChanged("CanClose");
                }
            }
        }
        private bool _canClose = true;

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(
                        param => this.OnRequestClose(),
                        param => CanClose);
                }

                return _closeCommand;
            }
        }

        public event EventHandler RequestClose;

        private void OnRequestClose()
        {
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
