/*
 * Dialog that holds the chosen resolution, image width and image height for a bitmap export. Their
 * defaults are 96, 9.0 and 7.0 until changed. The caller shows it with ShowDialog and reads
 * Resolution, ImageWidth and ImageHeight once it returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    /// <summary>
    /// Interaction logic for ExportBitmap.xaml
    /// </summary>
    public partial class ExportBitmap : Window
    {
        /// <summary>
        /// Declared as dependency properties so the dialog's inputs can bind two-way to them. Each
        /// registered default applies until a value is set.
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty =
            DependencyProperty.Register("Resolution", typeof(int),
            typeof(ExportBitmap),
            new UIPropertyMetadata(96));
        
        public int Resolution
        {
            get { return (int)GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }



        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double),
            typeof(ExportBitmap),
            new UIPropertyMetadata(9.0));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }


        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double),
            typeof(ExportBitmap),
            new UIPropertyMetadata(7.0));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }



        public ExportBitmap()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
            // return true; button2 returns false the same way.
            this.DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
