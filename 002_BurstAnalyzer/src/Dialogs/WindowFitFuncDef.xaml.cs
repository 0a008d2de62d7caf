/*
 * Dialog code for editing one fit function in place. The main grid binds straight to the FitFunc
 * passed in, so edits reach it at once and the caller decides whether to undo them. Each change to
 * the formula text, the parameter list or a grid cell reruns CheckFunctionStr, which gives the
 * formula and the names x plus parameters to a private UserFunc and colours the text box by the
 * result. Pressing Down in the formula box opens a keyword list at the caret, and choosing an
 * entry inserts it prefixed with Math. before returning focus to the box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using Burst_Analyzer.CurveFit;

namespace Burst_Analyzer.Dialogs
{
    public partial class WindowFitFuncDef : Window
    {
        public static RoutedCommand FitParamAdd = new RoutedCommand();
        public static RoutedCommand FitParamRemove = new RoutedCommand();
        public static RoutedCommand FitParamAuto = new RoutedCommand();

        /// <summary>
        /// caretIndex is the insertion point saved when the keyword list opens; listBox1_KeyUp
        /// inserts there after focus has moved to the list.
        /// </summary>
        FitFunc fitFunc;
        /// <summary>
        /// One UserFunc serves every check and auto-generation. Between calls it holds the last
        /// formula with the parameter names only.
        /// </summary>
        UserFunc userFunc;
        int caretIndex;
        
        public WindowFitFuncDef(FitFunc ff)
        {
            InitializeComponent();
            fitFunc = ff;
            userFunc = new UserFunc();
            gridMain.DataContext = fitFunc;
           
        }

        #region Function String Check

        private void textBoxFunction_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox text = sender as TextBox;
            if (text == null) return;

            CheckFunctionStr(text.Text);
        }

        /// <summary>
        /// Example: the formula a*x+b with parameters a and b is checked against {"x","a","b"}. If
        /// HasError is set the box turns pale red, otherwise pale green, and labelError shows
        /// ErrorTxt in either case.
        /// </summary>
        private void CheckFunctionStr(string sfunc)
        {
            //check if function string have problem
            List<string> paramlist = new List<string>();
            
            paramlist.Add("x"); //the 1st variable name is "x"

            // Names are read from the current list, so a parameter just added, renamed or removed
            // takes part in the check at once.
            for (int i = 0; i < fitFunc.FitParamList.Count; i++)
            {
                paramlist.Add(fitFunc.FitParamList[i].Name);
            }

            userFunc.SetFunction(fitFunc.Name, sfunc, paramlist.ToArray());
            if (userFunc.HasError)
            {
                textBoxFunction.Background = new SolidColorBrush(Color.FromRgb(255, 240, 240));
            }
            else
            {
                textBoxFunction.Background = new SolidColorBrush(Color.FromRgb(240, 255, 240));
            }
            labelError.Content = userFunc.ErrorTxt;
            //remove fisrt variable('x')
            paramlist.RemoveAt(0); 
            // The second SetFunction leaves userFunc with the parameter names only, without x;
            // FitParamAuto starts from this state when it calls AutoGenerateParamList.
            userFunc.SetFunction(fitFunc.Name, sfunc, paramlist.ToArray());

        }

        #endregion

        #region FitParam DataGrid
        /// <summary>
        /// Every new row is named param, so two adds give duplicate names; nothing here rejects
        /// duplicates.
        /// </summary>
        private void FitParamAdd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //new fit param
            FitParam param=new FitParam();
            param.Name = "param";
            fitFunc.FitParamList.Add(param);

            //recheck
            CheckFunctionStr(textBoxFunction.Text);
        }

        private void FitParamRemove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Does nothing when no row is selected. A recheck runs even if the user cancels the
            // deletion.
            FitParam param = dataGridParameter.SelectedItem as FitParam;
            if (param == null)
                return;

            if (MessageBox.Show("Really delete the parameter '" + param.Name + "'?", Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                //ID Changed! Selection changed too!
                dataGridParameter.Items.MoveCurrentToNext();
                // The grid's current item moves to the next row before the removal, so the current
                // item does not stay on the deleted parameter.
                fitFunc.FitParamList.Remove(param);
                
            }

            //recheck
            CheckFunctionStr(textBoxFunction.Text);
        }


        /// <summary>
        /// Replaces the whole parameter list. Old start values, bounds and fixed flags are dropped,
        /// and each name that UserFunc reports gets a fresh default FitParam.
        /// </summary>
        private void FitParamAuto_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //new function  (temper for check valid)
            userFunc.AutoGenerateParamList();

            string[] list = userFunc.GetParamNames;

            //save params
            fitFunc.FitParamList.Clear();
            for (int i = 0; i < list.Length; i++)
            {
                FitParam fp = new FitParam();
                fp.Name = list[i];
                fitFunc.FitParamList.Add(fp);
            }

            //recheck
            CheckFunctionStr(textBoxFunction.Text);
        }

        /// <summary>
        /// The grid can still be null while XAML is loading; CanExecute then stays at its default
        /// of false.
        /// </summary>
        private void FitParamItemSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            if (dataGridParameter != null)
                e.CanExecute = (dataGridParameter.SelectedItem as FitParam) != null;
        }

        /// <summary>
        /// Runs when a cell edit ends, so a renamed parameter is rechecked against the formula.
        /// </summary>
        private void dataGridParameter_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            //whenever a value changed
            CheckFunctionStr(textBoxFunction.Text);
        }

        #endregion

        /// <summary>
        /// Any other way of closing leaves ShowDialog returning false, which WindowFitFuncLib
        /// treats as cancel and uses to restore the formula.
        /// </summary>
        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If we are called as a result of the OK button, close with result true.
            // Remember, this is the command handler for both the command sources(both buttons).
            Button button = e.Source as Button;
            if (button != null)
            {
                if (button == btnOk)
                    DialogResult = true;
            }
            Close();
        }

        /// <summary>
        /// Saves the caret, selects the first keyword, shows the list and sets its left margin to
        /// the caret's x position plus the box's left margin, then focuses that item. If the item
        /// container is not generated yet, the list is shown but neither moved nor focused.
        /// </summary>
        private void textBoxFunction_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Down) && e.OriginalSource as System.Windows.Controls.TextBox != null)
            {
                //press key push down from textbox
                
                caretIndex = textBoxFunction.CaretIndex;
                listBox1.SelectedIndex = 0;
                listBox1.Visibility = System.Windows.Visibility.Visible;
                ListBoxItem item = listBox1.ItemContainerGenerator.ContainerFromIndex(listBox1.SelectedIndex) as ListBoxItem;
                if (item != null)
                {
                    Rect rect=textBoxFunction.GetRectFromCharacterIndex(caretIndex);
                    Thickness t = listBox1.Margin;
                    t.Left = rect.BottomLeft.X +textBoxFunction.Margin.Left;
                    listBox1.Margin = t;
                    Keyboard.Focus(item);
                }
                
            }
             
        }

        private void textBoxFunction_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hides the list when the text box gets focus back, so a list left from an earlier
            // Down press does not stay visible.
            listBox1.Visibility = System.Windows.Visibility.Hidden;
        }
        

        /// <summary>
        /// Tab, Enter or Right on a list item inserts the chosen keyword with Math. in front of it
        /// at the saved caret. A space goes first when the character before the caret is not white
        /// space; for example, text a* with caret 2 gets a space because * is not white space.
        /// </summary>
        private void listBox1_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.OriginalSource as ListBoxItem != null))
            {
                switch (e.Key)
                { 
                    case Key.Tab:
                    case Key.Return:
                    case Key.Right:
                        string str=textBoxFunction.Text;  //old string
                        string inserttxt="Math." + listBox1.SelectedItem as string;  //the string we 'll insert
                        if (caretIndex > 0 && !char.IsWhiteSpace(str[caretIndex - 1]))
                        {
                            inserttxt = " " + inserttxt;  //insert " " when we need
                        }
                        textBoxFunction.Text = str.Insert(caretIndex, inserttxt);
                        textBoxFunction.CaretIndex = caretIndex + inserttxt.Length-1;
                        // Collapsed, unlike Hidden, gives up the list's layout space.
                        listBox1.Visibility = System.Windows.Visibility.Collapsed;
                        Keyboard.Focus(textBoxFunction);
                        break;
                }
                
            }
        }

        /// <summary>
        /// The tooltip opens on mouse up and closes when the pointer leaves, so it can be shown by
        /// clicking. The cast needs the image's ToolTip to hold a ToolTip object, or it throws
        /// InvalidCastException.
        /// </summary>
        private void image1_MouseUp(object sender, MouseEventArgs e)
        {
            var image = sender as Image;
            ((ToolTip)image.ToolTip).IsOpen = true;
        }

        private void image1_MouseLeave(object sender, MouseEventArgs e)
        {
            var image = sender as Image;
            ((ToolTip)image.ToolTip).IsOpen = false;
        }

        
    }

}
