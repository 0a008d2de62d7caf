/*
 * Writes an FCS curve to a text file in sections. A [Properties] section holds the metadata and a
 * [Data] section holds tab-separated tau and value pairs. When fit is non-null, a [Model] section
 * with the fit function and parameters and a [Fit] section with the fitted curve are added.
 * Numbers use the invariant culture, so the file has '.' as decimal separator in any locale. Any
 * exception while writing is shown in a message box instead of being thrown.
 */
using System;
using System.Globalization;
using System.Windows;
using Burst_Analyzer.CurveFit;

namespace Burst_Analyzer.FCS
{
    internal static class FcsUtil
    {
        public static void ExportAsTxt(this ClassFCS fcs, string filename, FitFuncWithData fit)
        {
            // A null curve writes nothing and creates no file.
            if (fcs == null) return;

            try
            {
                // The StreamWriter overwrites any existing file. The using block closes it even
                // when an exception jumps to the catch, leaving whatever was written so far.
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(filename))
                {
                    writer.WriteLine("[Properties]");
                    writer.WriteLine("Burst Analyzer 2.0.134");
                    writer.WriteLine("FCS Curve Type={0:s}", fcs.CurveType);
                    writer.WriteLine("Project File={0:s}", fcs.ProjectName);
                    writer.WriteLine("Data File={0:s}", fcs.DataFileName);
                    // Numbers are converted with ToString first, so the :s specifier of the format
                    // item is applied to a string and has no effect.
                    writer.WriteLine("Time Trace 1 No={0:s}", fcs.TimeTrace1_No.ToString("d", CultureInfo.InvariantCulture));
                    writer.WriteLine("Time Trace 2 No={0:s}", fcs.TimeTrace2_No.ToString("d", CultureInfo.InvariantCulture));
                    writer.WriteLine("Time Trace 1 Name={0:s}", fcs.TimeTrace1_Name);
                    writer.WriteLine("Time Trace 2 Name={0:s}", fcs.TimeTrace2_Name);
                    writer.WriteLine("Start of FCS curve={0:s} s", fcs.TimeBegin_s.ToString("g", CultureInfo.InvariantCulture));
                    writer.WriteLine("Length of FCS curve={0:s} s", fcs.TimeLength_s.ToString("g", CultureInfo.InvariantCulture));
                    writer.WriteLine("Number of Points={0:s}", fcs.Count.ToString("d", CultureInfo.InvariantCulture));
                    writer.WriteLine("Number of Bins per Cascade={0:s}", fcs.PointsPerCascade.ToString("d", CultureInfo.InvariantCulture));
                    writer.WriteLine("Number of Photons1={0:s}", fcs.NumberOfPhotons1.ToString("d", CultureInfo.InvariantCulture));
                    writer.WriteLine("Number of Photons2={0:s}", fcs.NumberOfPhotons2.ToString("d", CultureInfo.InvariantCulture));
                    // The invariant "G" pattern writes month, day, year and then 24-hour time,
                    // independent of the user's locale.
                    writer.WriteLine("Creation Time Stamp={0:s}", fcs.CreationTimeStamp.ToString("G", CultureInfo.InvariantCulture));
                    writer.WriteLine();
                    
                    if( fit != null)
                    {
                        writer.WriteLine("[Model]");
                        writer.WriteLine("Name={0:s}",fit.FitModel.Name);
                        writer.WriteLine("Function={0:s}",fit.FitModel.GetFunction); 
                        for( int i=0; i<fit.FitParamList.Count; i++)
                        {
                            writer.WriteLine("{0:s}={1:s}",fit.FitParamList[i].Name, fit.FitParamList[i].Value.ToString("g",CultureInfo.InvariantCulture));
                        }
                        writer.WriteLine();
                    }

                    writer.WriteLine("[Data]");
                    writer.WriteLine("tau (ms)\tFCS");
                    double[] tau_ms = fcs.CurveX();
                    double[] val = fcs.CurveY();

                    // The loop runs to fcs.Count, so CurveX and CurveY must each return at least
                    // Count values.
                    for (int i = 0; i < fcs.Count; i++)
                    {
                        string s = string.Format("{0:s}\t{1:s}",
                            tau_ms[i].ToString("g", CultureInfo.InvariantCulture),
                            val[i].ToString("g", CultureInfo.InvariantCulture));
                        writer.WriteLine(s);
                    }

                    writer.WriteLine();

                    if (fit != null)
                    {
                        writer.WriteLine("[Fit]");
                        writer.WriteLine("tau (ms)\tFit");
                        tau_ms = fit.DataX;
                        val = fit.FitY;

                        // The loop length comes from FitY, so DataX must hold at least as many x
                        // values.
                        for (int i = 0; i < fit.FitY.Length; i++)
                        {
                            string s = string.Format("{0:s}\t{1:s}",
                                tau_ms[i].ToString("g", CultureInfo.InvariantCulture),
                                val[i].ToString("g", CultureInfo.InvariantCulture));
                            writer.WriteLine(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message includes the exception text. The method then returns normally, so
                // callers are not told that the export failed.
                MessageBox.Show("Error while exporting the FCS-information!\n" + ex.Message, "Burst Analyzer",
                  MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
