/*
 * Shows one ClassSpcFile in a read-only dialog. The System Parameters tab lists its sysParaList in
 * a grid, and the Info tab shows text built from its module, revision and setup fields. The Close
 * command binding in the window's XAML ends the dialog.
 */
namespace Burst_Analyzer.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel; // DescriptionAttribute
    using System.Text; // StringBuilder
    using System.Data; // DataTable, ...
    using Burst_Analyzer;

    /// <summary>Interaktionslogik für WindowDatafileInfo</summary>
    public partial class WindowDatafileInfo : Window
    {
        public WindowDatafileInfo(ClassSpcFile spcDataFile)
        {
            InitializeComponent();

            // The grid takes the list object itself as its source rather than a copy of its rows.
            this.dataGrid1.ItemsSource = spcDataFile.sysParaList;
            this.textBox1.Text = (spcDataFile.ModulText + " #" +
                spcDataFile.ModulType.ToString() + Environment.NewLine + Environment.NewLine +
                "Software-Revision: " + spcDataFile.Revision.ToString() + Environment.NewLine +
                spcDataFile.SetupInfoText + Environment.NewLine +
                spcDataFile.SetupParamText);
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
