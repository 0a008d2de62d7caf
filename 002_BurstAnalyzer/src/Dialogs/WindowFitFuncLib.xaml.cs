/*
 * Library dialog that lists the functions of a CurveFitting object and adds, removes and edits
 * them. The list box shows the BindingList itself, so every change appears at once in the list and
 * in the shared library, with no save step here. Editing opens WindowFitFuncDef on the selected
 * function.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Burst_Analyzer.CurveFit;

namespace Burst_Analyzer.Dialogs
{
    /// <summary>
    /// WindowFitFuncLib.xaml 的交互逻辑
    /// </summary>
    public partial class WindowFitFuncLib : Window
    {
        public static RoutedCommand FitFuncAdd = new RoutedCommand();
        public static RoutedCommand FitFuncRemove = new RoutedCommand();
        public static RoutedCommand FitFuncEdit = new RoutedCommand();
        
        CurveFitting curveFitting;

        public WindowFitFuncLib(CurveFitting cf)
        {
            InitializeComponent();

            curveFitting = cf;
            listBoxFitFuncLibrary.ItemsSource = curveFitting.FitFuncList;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each add gives a function named new function with no formula and no parameters; names
        /// may repeat.
        /// </summary>
        private void FitFuncAdd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //new default function
            FitFunc func = new FitFunc();
            func.Name = "new function";

            curveFitting.FitFuncList.Add(func);

        }

        private void FitFuncRemove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //delete it
            FitFunc func=listBoxFitFuncLibrary.SelectedItem as FitFunc;

            if(func==null)
                return;

            // The function is removed only after the user confirms with OK.
            if (MessageBox.Show("Really delete the function '" + func.Name + "'?", Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                curveFitting.FitFuncList.Remove(func);
            }
            
        }

        private void FitFuncEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FitFunc func = listBoxFitFuncLibrary.SelectedItem as FitFunc;
            if (func == null)
                return;

            WindowFitFuncDef dialog = new WindowFitFuncDef(func);

            dialog.Owner = this;
            //place in the screen center
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The dialog edits func directly through its bindings, so the formula text is saved
            // first and written back on any result but OK. Only FunctionStr is put back; name and
            // parameter changes stay.
            string str = func.FunctionStr;  //old string
            if (dialog.ShowDialog() != true)
            {
                func.FunctionStr = str;
            }
        }

        /// <summary>
        /// Enables the command only while a function is selected.
        /// </summary>
        private void FitFuncItemSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (listBoxFitFuncLibrary.SelectedItem as FitFunc) != null;
        }
    }
}
