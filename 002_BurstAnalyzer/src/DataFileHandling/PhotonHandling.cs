/*
 * Turns an array of photons into per-time-trace count traces and per-trace microtime histograms,
 * then applies noise corrections to the traces. SetPhotonArr stores the photons and marks the
 * results stale. PrepaireBinStream builds the router-to-trace map, bins the photons and reads the
 * correction settings. ProcessBinStream then copies the raw traces into the processed ones and
 * applies crosstalk, scale and offset corrections in that order. MicrotimeHist and
 * ExportMicrotimeHist bin again on their own when the data is stale, and every binning run also
 * recomputes the lifetime estimates.
 */
using Burst_Analyzer.Configuration;
using Burst_Analyzer.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Burst_Analyzer.DataFileHandling
{
    /// <summary>
    /// One correction entry. channelDest is the trace that gets changed, and channelSource is the
    /// trace subtracted from it for crosstalk, or -1 for scale and offset entries.
    /// </summary>
    public struct noiseCorrStruct
    {
        public int channelSource;
        public int channelDest;
        public double corrValue;

        public noiseCorrStruct(double value, int channel)
        {
            channelDest = channel;
            channelSource = -1;
            corrValue = value;
        }
        public noiseCorrStruct(double value, int channelDest, int channelSource)
        {
            this.channelDest = channelDest;
            this.channelSource = channelSource;
            corrValue = value;
        }
    }


    public class PhotonHandling
    {
        #region Member

        private Photon[] photonArr;
        private double macrotimeBase_us;
        private List<int[]> listMicrotimeHist; // first index: time trace, second: microtime bin
        private List<double[]> timeTracesY_raw; // first index: time trace, second: time bin
        private List<double[]> timeTracesY_processed;
        private int[] timeTraceX;
        private int timeBin_us;
        /// <summary>
        /// Set to false by SetPhotonArr and to true only at the end of ConvertToBinStream.
        /// </summary>
        private bool upToDate;
        private TimeTraces ttDef;
        private int microtimeBins;
        /// <summary>
        /// The first and last absolute time-bin numbers covered by the current photons, and the
        /// offsets that turn a bin number into an array index.
        /// </summary>
        private int timeTraceXMinSel_Bin;
        private int timeTraceXMaxSel_Bin;
        /// <summary>
        /// Recomputed by ProcessBinStream and never below 1.
        /// </summary>
        private double timeTraceYMax;
        private CompleteRouterList completeRouterList;
        private List<TimeTraceWrapperItem> traceList;
        private double microtimeBinSize_ns;
        private double cacheStart_ms;
        private double cacheStop_ms;
        private bool noiseCorrEnabled;
        private List<noiseCorrStruct> noiseCorrScale;
        private List<noiseCorrStruct> noiseCorrOffset;
        private List<noiseCorrStruct> noiseCorrCrosstalk;

        #endregion


        #region Property
        public LifetimeCorrectionListWrapper Lifetimes;
        /// <summary>
        /// For example, a timeBin_us of 500 gives 0.5 ms.
        /// </summary>
        public double TimeBin_ms { get { return timeBin_us * 0.001; } }
        public int TimeBin_us { get { return timeBin_us; } }
        public Photon[] PhotonArr { get { return photonArr; } }
        public int Count { get { if (photonArr != null) { return photonArr.Length; } else return 0; } }
        public int TimeTracesCount { get { if (ttDef != null) { return ttDef.TimeTraceList.Count; } else return 0; } }
        /// <summary>
        /// After the first binning run this is the fixed microtimeBins size, not the number of
        /// traces.
        /// </summary>
        public int MicrotimeHistCount { get { if (listMicrotimeHist != null) { return microtimeBins; } else return 0; } }
        public int TimeTraceXMinSel_Bin { get { return timeTraceXMinSel_Bin; } }
        public int TimeTraceXMaxSel_Bin { get { return timeTraceXMaxSel_Bin; } }
        public double TimeTraceYMax { get { return timeTraceYMax; } }
        public int[] TimeTraceX { get { return timeTraceX; } }
        public List<double[]> TimeTracesY { get { return timeTracesY_processed; } }
        public double MicrotimeBinSize_ns { get { return microtimeBinSize_ns; } }
        public double CacheStart_ms { get { return cacheStart_ms; } }
        public double CacheStop_ms { get { return cacheStop_ms; } }
        #endregion

        /// <summary>
        /// This only stores the binning parameters. The photons and trace definitions come later,
        /// from SetPhotonArr and PrepaireBinStream, which must both run before any binning.
        /// </summary>
        public PhotonHandling(double macrotimeBase_us, int microtimeBins, double microtimeBinSize_ns, LifetimeCorrectionList livetimeCorrections)
        {
            this.macrotimeBase_us = macrotimeBase_us;
            this.microtimeBins = microtimeBins;
            this.microtimeBinSize_ns = microtimeBinSize_ns;
            photonArr = null;
            upToDate = false;
            timeTracesY_raw = new List<double[]>();
            timeTracesY_processed = new List<double[]>();
            this.Lifetimes = new LifetimeCorrectionListWrapper(livetimeCorrections);

        }

        /// <summary>
        /// The photons are not binned again here. Only upToDate is cleared, so the next
        /// MicrotimeHist or export call bins them again.
        /// </summary>
        public void SetPhotonArr(Photon[] photonArr, double areaStart_ms, double areaStop_ms)
        {
            this.photonArr = photonArr;
            cacheStart_ms = areaStart_ms;
            cacheStop_ms = areaStop_ms;
            upToDate = false;
        }

        /// <summary>
        /// Returns true if any router entry for the photon's channel belongs to timeTraceNo and
        /// either has no microtime filter or has the photon's microtime inside the inclusive
        /// start-to-stop bin window. It needs completeRouterList from PrepaireBinStream, and it
        /// overwrites the shared traceList field.
        /// </summary>
        public bool IsCurrentPhotonInTimeTrace(Photon photon, int timeTraceNo)
        {
            traceList = completeRouterList.Items[photon.RouterChannel];
            foreach (var itm in traceList)
            {
                if (itm.TraceNo == timeTraceNo)
                {
                    if (itm.MicrotimeEnabled)
                    {
                        if (photon.MicroTime_ticks >= itm.MicrotimeStart_bin & photon.MicroTime_ticks <= itm.MicrotimeStop_bin)
                        {
                            return true;
                        }
                    }
                    else return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The order matters here. The router map must exist before ConvertToBinStream looks up
        /// channels in it, and ttDef must be set before InitNoiseCorrList reads TimeTracesCount.
        /// The processed traces stay all zero until ProcessBinStream is called.
        /// </summary>
        public void PrepaireBinStream(int timeBin_us, TimeTraces timeTraces, ConfigNoiseCorrection noiseCorr)
        {
            this.timeBin_us = timeBin_us;
            this.ttDef = timeTraces;

            completeRouterList = new CompleteRouterList(ttDef.TimeTraceList, MicrotimeBinSize_ns, microtimeBins);
            
            ConvertToBinStream();

            InitNoiseCorrList(noiseCorr);
        }

        public int[] MicrotimeHist(int timeTraceNo)
        {
            // Stale data is binned again here with the bin size and trace definitions from the
            // last PrepaireBinStream call.
            if (!upToDate) ConvertToBinStream();
            return listMicrotimeHist[timeTraceNo];
        }

        private void ConvertToBinStream()
        {

            // get smallest and largest macrotime from photonArr
            Int64 macroTimeMin = 0;
            Int64 macroTimeMax = 0;
            // The first and last photons are taken as the smallest and largest macrotimes, so the
            // array must be sorted by macrotime. An empty array leaves both at 0.
            if (photonArr.Length > 0)
            {
                macroTimeMin = photonArr[0].MacroTime_ticks;
                macroTimeMax = photonArr[photonArr.Length - 1].MacroTime_ticks;
            }


            int length = 0; // length of timeTraceX
            int timeTraceIndex = 0;

            // scaling from macrotime bins to timeBin
            timeTraceXMinSel_Bin = (int)Math.Truncate(macroTimeMin * macrotimeBase_us / timeBin_us);
            // Example: with macrotimeBase_us 0.05 and timeBin_us 1000, a minimum of 100000 ticks
            // gives bin 5. A maximum of 300000 ticks gives 15 + 1 = 16, so the length is 16 − 5 +
            // 1 = 12 bins.
            timeTraceXMaxSel_Bin = (int)Math.Truncate(macroTimeMax * macrotimeBase_us / timeBin_us) + 1; // because 0 has index=0, so the lenght is increased by "1"
            // calc. length of output array
            length = TimeTraceXMaxSel_Bin - TimeTraceXMinSel_Bin + 1;


            timeTraceX = new int[length];
            // All trace and histogram arrays are rebuilt from scratch, sized by the current trace
            // count, so the results of earlier runs are dropped.
            timeTracesY_raw.Clear();
            timeTracesY_processed.Clear();
            listMicrotimeHist = new List<int[]>();
            for (int i = 0; i < ttDef.TimeTraceList.Count; i++)
            {
                timeTracesY_raw.Add(new double[length]);
                timeTracesY_processed.Add(new double[length]);
                // A photon's microtime tick count is used directly as an index into this array, so
                // it must be below microtimeBins.
                listMicrotimeHist.Add(new int[microtimeBins]);
            }

            // prepair x-data
            for (int i = 0; i < length; i++)
            {
                // The x-values are absolute bin numbers, not indices starting at zero.
                timeTraceX[i] = TimeTraceXMinSel_Bin + i;
            }


            for (int i = 0; i < photonArr.Length; i++)
            {
                int timeTraceNoCurr = -1;

                //Get trace index list for current router channel
                traceList = completeRouterList.Items[photonArr[i].RouterChannel];

                // The time-bin index is worked out only when this router feeds at least one trace.
                // Example: with the numbers above, 123456 ticks gives trunc(6.17) − 5 = 1.
                if (traceList.Count > 0)
                {
                    // index scaling from macrotime bins (photon timestamp in ticks) to timeBin
                    timeTraceIndex = (int)Math.Truncate(photonArr[i].MacroTime_ticks * macrotimeBase_us / timeBin_us) - TimeTraceXMinSel_Bin;
                }

                // if current TimeTrace is different from the previous TimeTrace (also if is disabled), stack this photon in the appropriate TimeTrace
                for (int j = 0; j < traceList.Count; j++)
                {
                    // An entry is handled only when its trace number differs from timeTraceNoCurr,
                    // the trace the previous entry counted this photon in (-1 if it failed its
                    // microtime filter).
                    if (timeTraceNoCurr != traceList[j].TraceNo)
                    {
                        // switching to current router                        
                        timeTraceNoCurr = traceList[j].TraceNo;





                        // checking microtime filter for current time trace from current router
                        if (traceList[j].MicrotimeEnabled)
                            if (photonArr[i].MicroTime_ticks < traceList[j].MicrotimeStart_bin | photonArr[i].MicroTime_ticks > traceList[j].MicrotimeStop_bin)
                                timeTraceNoCurr = -1; // set to invalid for this photon, if the microtime of this photon is out of selected microtime window

                        if (timeTraceNoCurr >= 0)
                        {
                            // increment Y-value at the calculated time bin location in the appropriate timetrace
                            timeTracesY_raw[timeTraceNoCurr][timeTraceIndex]++;
                            // The time trace and the microtime histogram are always incremented
                            // together, so each histogram counts exactly the photons added to its
                            // trace.
                            listMicrotimeHist[timeTraceNoCurr][photonArr[i].MicroTime_ticks]++;
                        }

                    }
                }
            }


            // Updating Lifetimes with current measured microtime-histogram
            UpdateLifetimes();



            // The results are marked current only after the lifetimes are updated as well.
            this.upToDate = true;
        }


        /// <summary>
        /// Only corrections that change something are stored: a scale other than 1, an offset other
        /// than 0 and crosstalk other than 0. ProcessBinStream can then skip the neutral ones. The
        /// three settings arrays must cover TimeTracesCount entries, and Crosstalk must cover its
        /// square.
        /// </summary>
        private void InitNoiseCorrList(ConfigNoiseCorrection noiseCorr)
        {
            noiseCorrEnabled = noiseCorr.Enabled;
            noiseCorrScale = new List<noiseCorrStruct>();
            noiseCorrOffset = new List<noiseCorrStruct>();
            noiseCorrCrosstalk = new List<noiseCorrStruct>();

            // check for used (not neutral) corrections and store these
            for (int i = 0; i < TimeTracesCount; i++)
            {
                if (noiseCorr.Scale[i] != 1.0)
                    noiseCorrScale.Add(new noiseCorrStruct(noiseCorr.Scale[i], i));
                if (noiseCorr.Offset[i] != 0.0)
                    noiseCorrOffset.Add(new noiseCorrStruct(noiseCorr.Offset[i], i));

                for (int j = 0; j < TimeTracesCount; j++)
                {
                    // The crosstalk matrix is flattened with the destination trace i and the
                    // source trace j at i + j × N. For example, with N = 2, Crosstalk[2] is
                    // destination 0 and source 1.
                    if (noiseCorr.Crosstalk[i + j * TimeTracesCount] != 0.0)
                        noiseCorrCrosstalk.Add(new noiseCorrStruct(noiseCorr.Crosstalk[i + j * TimeTracesCount], i, j));
                }
            }
        }

        /// <summary>
        /// The raw counts are never changed, so this can run again with the same bins. Example for
        /// one bin: destination 10, source 20, crosstalk 0.1 gives 8. A scale of 1.5 makes that 12,
        /// and an offset of 3 makes it 9.
        /// </summary>
        public void ProcessBinStream()
        {
            // copy binStream list into corrected binStream list
            for (int i = 0; i < TimeTracesCount; i++)
                timeTracesY_raw[i].CopyTo(timeTracesY_processed[i], 0);

            // With correction disabled, the processed traces are an exact copy of the raw ones.
            if (noiseCorrEnabled)
            {
                // do crosstalk correction
                foreach (var item in noiseCorrCrosstalk)
                {
                    // Crosstalk reads the processed source trace, so an earlier crosstalk entry in
                    // the list can already have changed it. The result is clamped at 0.
                    for (int i = 0; i < timeTraceX.Length; i++)
                        timeTracesY_processed[item.channelDest][i] = Math.Max(0, timeTracesY_processed[item.channelDest][i] - timeTracesY_processed[item.channelSource][i] * item.corrValue);
                }

                // do scale correction
                foreach (var item in noiseCorrScale)
                {
                    for (int i = 0; i < timeTraceX.Length; i++)
                        timeTracesY_processed[item.channelDest][i] *= item.corrValue;
                }

                // do offset correction
                foreach (var item in noiseCorrOffset)
                {
                    // Offset comes last, after scaling, and it is also clamped so that no bin goes
                    // negative.
                    for (int i = 0; i < timeTraceX.Length; i++)
                        timeTracesY_processed[item.channelDest][i] = Math.Max(0, timeTracesY_processed[item.channelDest][i] - item.corrValue);
                }
            }

            // update Ymax
            timeTraceYMax = 1;
            // The maximum starts at 1, so all-zero traces still give a Y range of at least 1.
            for (int i = 0; i < TimeTracesCount; i++)
            {
                timeTraceYMax = Math.Max(timeTraceYMax, timeTracesY_processed[i].Max());
            }
        }


        /// <summary>
        /// Updates the lifetimes inside the Lifetimes class.
        /// </summary>
        private void UpdateLifetimes()
        {
            // For each trace, the first moment that LifetimeTools gives for the histogram is
            // multiplied by microtimeBinSize_ns to give the lifetime in ns, and the position of
            // the highest bin is converted in the same way. Lifetimes.Items must hold at least
            // TimeTracesCount entries.
            int max_pos;
            double max_value;
            for (int i = 0; i < TimeTracesCount; i++)
            {
                Lifetimes.Items[i].Lifetime_ns = LifetimeTools.FirstMoment(listMicrotimeHist[i]) * microtimeBinSize_ns;
                LifetimeTools.GetMaximum(listMicrotimeHist[i], out max_pos, out max_value);
                Lifetimes.Items[i].MaxPosition_ns = max_pos * microtimeBinSize_ns;
                Lifetimes.Items[i].MaxValue_counts = max_value;
            }
        }


        public void ExportMicrotimeHist(string filename)
        {
            // A stale cache is binned again before writing, and any exception from that binning is
            // not caught by the try block below.
            if (!upToDate) ConvertToBinStream();


            // Write errors are shown to the user in a message box and are not passed on to the
            // caller.
            try
            {
                using (TextWriter writer = new StreamWriter(filename))
                {
                    writer.WriteLine("[Microtime-Histogram]");
                    writer.WriteLine("Burst Analyzer 2.0.134");
                    writer.WriteLine("BinWidth_ns=" + MicrotimeBinSize_ns.ToString(CultureInfo.InvariantCulture));
                    for (int i = 0; i < TimeTracesCount; i++)
                    {
                        // The lifetimes are written with one decimal, and the invariant culture
                        // keeps '.' as the separator.
                        writer.WriteLine("tau" + (i + 1).ToString(CultureInfo.InvariantCulture) + "_ns=" + Lifetimes.Items[i].Lifetime_ns.ToString("0.0", CultureInfo.InvariantCulture));
                    }
                    writer.WriteLine();

                    // Histogram values
                    writer.WriteLine("[Data]");
                    writer.Write("x (ns)");
                    for (int j = 0; j < TimeTracesCount; j++)
                    {
                        writer.Write("\ttrace" + (j + 1).ToString(CultureInfo.InvariantCulture));
                    }
                    writer.WriteLine();

                    // There is one row per microtime bin, and x is the start of the bin. For
                    // example, with 0.05 ns bins, row 3 has x = 0.15.
                    for (int i = 0; i < MicrotimeHistCount; i++)
                    {
                        writer.Write((i * MicrotimeBinSize_ns).ToString(CultureInfo.InvariantCulture));
                        for (int j = 0; j < TimeTracesCount; j++)
                        {
                            writer.Write("\t" + listMicrotimeHist[j][i].ToString(CultureInfo.InvariantCulture));
                        }
                        writer.WriteLine();
                    }
                }
            }
            catch (System.Exception exc)
            {
                MessageBox.Show("Error while exporting the microtime-histogram!\n" + exc.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }

}
