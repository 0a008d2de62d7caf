/*
 * Distinguishes the two histogram kinds, with Hist1D as the default zero value.
 */
namespace Burst_Analyzer.Project.ViewModel
{
    public enum HistogramType { Hist1D, Hist2D }
}
