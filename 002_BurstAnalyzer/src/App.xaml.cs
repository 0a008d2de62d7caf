/*
 * Catches every unhandled exception on the UI dispatcher, shows its chain of messages in an error
 * box and marks it handled, so the application keeps running.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Burst_Analyzer.Project;

namespace Burst_Analyzer
{
    public partial class App : Application
    {
        /// <summary>
        /// Counts handler calls in progress; a message box pumps messages, so further exceptions
        /// can re-enter while one is open.
        /// </summary>
        private int exceptionDlgCount = 0;

        public App()
        {
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            exceptionDlgCount += 1;

            // Only the first three nested errors get a dialog; a fourth one arriving while three
            // boxes are open is still handled but shows nothing.
            if (exceptionDlgCount < 4)
            {
                string msgStr = e.Exception.Message;
                Exception ex = e.Exception;

                // Each inner exception's message is appended on its own line, outermost first.
                while (ex.InnerException != null)
                {
                    msgStr += "\n" + ex.InnerException.Message;
                    ex = ex.InnerException;
                }

                Window ownerWindow = new Window();
                ownerWindow.WindowState = WindowState.Minimized;
                ownerWindow.ShowInTaskbar = false;
                ownerWindow.Show();

                MessageBox.Show(ownerWindow, "Unexpected Error: " + msgStr, "Burst Analyzer 2.0.134", MessageBoxButton.OK, MessageBoxImage.Error);

                ownerWindow.Close();
            }

            exceptionDlgCount -= 1;

            e.Handled = true;
        }
    }
}
