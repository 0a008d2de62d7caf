/*
 * Enumerates the supported data file formats, with None as the default zero value.
 */
using System.Windows;


namespace Burst_Analyzer.DataModel.V1
{
    public enum FileTypes { None, SDT, TRA, TxtBin, SPC, T3R, PT2, TxtPhot };
}
