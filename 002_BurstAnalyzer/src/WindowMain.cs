/*
 * Part of the main ribbon window class. It keeps the photon handling object, the static routed
 * commands for the shortcuts, and small conversion functions that turn bin indices and coordinates
 * into plotted values. The two time conversions read the bin width from the photon handling
 * object, so they work only after that field is set.
 */
using System.Windows.Input;
using Burst_Analyzer.DataFileHandling;
using System.Windows.Controls.Ribbon;


namespace Burst_Analyzer {
  public partial class WindowMain : RibbonWindow {
    #region fields

    // Photon handling object
    private PhotonHandling photonHandling;

    #endregion

    #region static routed commands

    // Routed commands used for the shortcuts
    public static RoutedCommand ScrollToBegin = new RoutedCommand ();
    /// <summary>
    /// Each command is a static field, created once when the type initializes and shared by every
    /// window instance, so each one keeps a single identity.
    /// </summary>
    public static RoutedCommand ScrollLeftFast = new RoutedCommand ();
    public static RoutedCommand ScrollLeftSlow = new RoutedCommand ();
    public static RoutedCommand ScrollRightSlow = new RoutedCommand ();
    public static RoutedCommand ScrollRightFast = new RoutedCommand ();
    public static RoutedCommand ScrollToEnd = new RoutedCommand ();
    public static RoutedCommand Zoom1to1 = new RoutedCommand ();
    public static RoutedCommand AutoAddBursts = new RoutedCommand ();
    public static RoutedCommand DlgParamBursts = new RoutedCommand ();
    public static RoutedCommand AddBurstsFixedLengths = new RoutedCommand ();
    public static RoutedCommand EqualizeBurstLengths = new RoutedCommand ();
    public static RoutedCommand AddOneStepPerBurst = new RoutedCommand ();
    public static RoutedCommand DeleteAllBursts = new RoutedCommand ();
    public static RoutedCommand DeleteAllSteps = new RoutedCommand ();
    public static RoutedCommand RefreshAllPI = new RoutedCommand ();
    public static RoutedCommand EscapeKey = new RoutedCommand ();
    public static RoutedCommand ExportBursts = new RoutedCommand();
    public static RoutedCommand DlgParamNoiseCorrection = new RoutedCommand ();
    public static RoutedCommand DlgParamCrosstalkCorrection = new RoutedCommand ();
    public static RoutedCommand DlgTimeTraceDef = new RoutedCommand ();
    public static RoutedCommand AddSpcFile = new RoutedCommand ();
    public static RoutedCommand RemovePI = new RoutedCommand ();
    public static RoutedCommand DataFileInfo = new RoutedCommand();
    public static RoutedCommand ExportProjectAsTxt = new RoutedCommand();
    public static RoutedCommand ChartReturn = new RoutedCommand();
    public static RoutedCommand FcsExport = new RoutedCommand ();
    public static RoutedCommand CorrectionLifetimeOffset = new RoutedCommand ();
    public static RoutedCommand ExportMicrotimeHistAsTxt = new RoutedCommand();
    public static RoutedCommand License = new RoutedCommand();
    #endregion

    #region axis conversions

    /// <summary>
    /// Multiplies the bin index by the bin width in milliseconds; for example, bin 250 at a 0.1 ms
    /// bin width gives 25 ms. It throws NullReferenceException if photonHandling is still null.
    /// </summary>
    private double BinToTimeMain(int x) {
      return photonHandling.TimeBin_ms * x;
    }
    /// <summary>
    /// Returns y unchanged, because the main chart's vertical values are already in plotting units.
    /// </summary>
    private static double IdentityMainY(double y) {
      return y;
    }

    /// <summary>
    /// Uses the same formula and bin width as the main chart, so a given bin index maps to the same
    /// time in both views.
    /// </summary>
    private double BinToTimeOverview(int x) {
      return photonHandling.TimeBin_ms * x;
    }
    private static double IdentityOverviewY(double y) {
      return y;
    }
    private static double IdentityX1(double x) {
      return x;
    }
    /// <summary>
    /// Widens the int to a double, for example 42 to 42.0; every int value converts exactly.
    /// </summary>
    private static double IntToDoubleY1(int y) {
      return y;
    }
    /// <summary>
    /// The numbered X/Y identity pairs pass coordinates through unchanged.
    /// </summary>
    private static double IdentityX2(double x) {
      return x;
    }
    private static double IdentityY2(double y) {
      return y;
    }
    private static double IdentityX3(double x) {
      return x;
    }
    private static double IdentityY3(double y) {
      return y;
    }
    private static double IdentityX4(double x) {
      return x;
    }
    private static double IdentityY4(double y) {
      return y;
    }

    #endregion axis conversions

    /// <summary>
    /// None is the enum's zero value, so an uninitialized field of this type reads as None.
    /// </summary>
    private enum AdornerResizeMode {
      None,
      Move,
      ResizeLeft,
      ResizeRight
    }
  }
}
