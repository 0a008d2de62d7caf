/*
 * Computes a photon correlation curve (ACF for one channel, CCF for two) from time tags given in
 * ascending time order, in integer units of timeBase_us. Lags shorter than half a finest-cascade
 * span come from exact photon-pair counting over a sliding FIFO into Py1. Longer lags come from a
 * multi-tau bin tree: each cascade holds binsPerCasc bins, and every two bins summed feed the next
 * cascade at double width. Callers feed photons through AddNextPhoton*, call StopCalcDuration to
 * flush the open bin, then read CurveX/CurveY/CurveW, which lazily merge both sources and
 * normalize them into G(tau)-1.
 */
using System;
using System.IO.Compression;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace Burst_Analyzer.FCS
{
    class ClassFCS : BackgroundWorker
    {
        
        /// <summary>
        /// Info: no. of photons
        /// </summary>
        public long NumberOfPhotons1
        {
            get { return N1; }
        }
        public long NumberOfPhotons2
        {
            // In ACF mode both counters are incremented for each photon, so N2 would only repeat
            // N1; 0 is reported when both trace numbers match.
            get { return (TimeTrace1_No == TimeTrace2_No) ? 0 : N2; }
        }
        public int PointsPerCascade
        {
            get {return binsPerCasc; }
        }

        /// <summary>
        /// Info: measurement start and total measurement time in seconds
        /// </summary>
        public double TimeBegin_s
        {
            // tmin1/tmin2 use 0 as "unset", so they hold the first non-zero time tag seen on each
            // channel.
            get { return Math.Min(tmin1, tmin2) * timeBase_s; }
        }
        public double TimeLength_s
        {
            get { return (Math.Max(tmax1, tmax2) - Math.Min(tmin1, tmin2)) * timeBase_s; }
        }

        /// <summary>
        /// Info/Settings: correlation/histogram time boundaries and resolution
        /// </summary>
        public double TauMin_ms
        {
            get { return this.curveXmin; }
            // Clearing the flag makes the next Count, CurveX, CurveY or CurveW call rebuild the
            // curve with the new lag window.
            set { curveXmin = value; curveArrCreated = false; }
        }
        public double TauMax_ms
        {
            get { return this.curveXmax; }
            set { curveXmax = value; curveArrCreated = false; }
        }
        public int Count
        {
            get
            {
                // Count reflects only points that pass the filters in CreateCurveArr, not the
                // number of lags collected.
                if (!curveArrCreated) { CreateCurveArr(); }
                return curveX.Count;
            }
        }

        /// <summary>
        /// Info/Settings: Curve type (ACF, CCF)
        /// </summary>
        public string CurveType { get; set; }
        /// <summary>
        /// Info: project and data file names, timetraces included in calculation
        /// </summary>
        public string ProjectName { get; set; }
        public string DataFileName { get; set; }
        public int TimeTrace1_No { get; set; }
        public int TimeTrace2_No { get; set; }
        public string TimeTrace1_Name { get; set; }
        public string TimeTrace2_Name { get; set; }

        /// <summary>
        /// Info: date/time when calculation was performed
        /// </summary>
        public DateTime CreationTimeStamp { get; private set; }

        /// <summary>
        /// Info: actual CPU core time used for calculation
        /// </summary>
        public TimeSpan CpuTime { get; private set; }

        /// <summary>
        /// Debugging
        /// </summary>
        public int DebugMaxPhotonsPerBin { get; private set; }
        public int DebugCascadeWeld { get; private set; }

        /// <summary>
        /// Var: weighting parameter for bin tree calculations, determines cascade of binning parameters
        /// </summary>
        private int cascWeld;
        
        /// <summary>
        /// Var: array of bintrees, representing all the cascades calculated
        /// </summary>
        private List<BinTreeCascade> bintree;
       
        /// <summary>
        /// Var: sorted queue for intermediate storage of photon timetag values, to calculate short-time correlation
        /// </summary>
        private Queue<long> photfifo;
        /// <summary>
        /// Time span between the oldest and newest tag in photfifo, kept incrementally so trimming
        /// needs no rescan.
        /// </summary>
        private long photfifoLength;
        
        /// <summary>
        /// Var: Array for collection of points from shortest cascade of bintree
        /// </summary>
        List<long> Px1;
        List<int> Py1;
        List<int> Pn1;

        /// <summary>
        /// Var: all time related variables in distinct time base, i.e. in microseconds
        /// </summary>
        private long tbintree;
        private int binsPerCasc;
        /// <summary>
        /// Photon counts in the current finest bin, which starts at tbintree; flushed into the tree
        /// when a later photon falls past the bin.
        /// </summary>
        private int newbin1;
        private int newbin2;
        /// <summary>
        /// Set by either channel method and used by StopCalcDuration to choose the ACF or CCF
        /// flush.
        /// </summary>
        private bool isCcf;
        private double timeBase_us;
        private double timeBase_ms
        {
            get { return timeBase_us * 0.001; }
        }
        private double timeBase_s
        {
            get { return timeBase_us * 0.000001; }
        }
        private long N1, N2, tmin1, tmin2, tmax1, tmax2;

        /// <summary>
        /// Var: final curve data
        /// </summary>
        private bool curveArrCreated;
        List<double> curveX, curveY, curveW;
        private double curveXmin, curveXmax;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ClassFCS(int noOfBinsPerCascade, double taumin_ms, double taumax_ms, double timebase_us, double avgphotrate)
        {
            binsPerCasc = noOfBinsPerCascade;
            // round(log2(2e8)) = 28, only an initial capacity; more cascades can still be
            // appended.
            int cascadeCapacity = (int)Math.Round(Math.Log(200000000) / Math.Log(2), 0);
            tmin1 = 0;
            tmin2 = 0;
            tmax1 = 0;
            tmax2 = 0;
            N1 = 0;
            N2 = 0;
            DebugMaxPhotonsPerBin = 0;
            DebugCascadeWeld = 0;

            bintree = new List<BinTreeCascade>(cascadeCapacity);
            
            photfifo = new Queue<long>();
            // The queue starts with a time tag of 0, so photfifoLength is measured from 0 on the
            // first enqueue.
            photfifo.Enqueue(0);
            photfifoLength = 0;
            
            Px1 = new List<long>();
            Py1 = new List<int>();
            Pn1 = new List<int>();
            
            timeBase_us = timebase_us;
            curveXmin = taumin_ms;
            curveXmax = taumax_ms;
            // Picks the finest bin width as a power of two near 1/avgphotrate/timeBase_ms in
            // time-base units, clamped to 2..2^20. Example: a ratio of 10 gives log2(10)=3.32, so
            // cascWeld=3 and width 8.
            cascWeld = (int)Math.Round(Math.Log(1 / avgphotrate / timeBase_ms) / Math.Log(2), 0);
            if (cascWeld < 1) {cascWeld = 1;}
            if (cascWeld > 20) {cascWeld = 20;}
            DebugCascadeWeld = cascWeld;
            bintree.Add(new BinTreeCascade(binsPerCasc, (1 << cascWeld)));
            tbintree = 0;
            // Px1 covers lags 0..binsPerCasc*width/2-1 one unit apart, e.g. 16 bins at width 8
            // give lags 0..63; this is exactly the range the FIFO pass in CreateCurveArr consumes
            // before the bin tree takes over.
            for (int i = 0; i < binsPerCasc * bintree[0].width / 2; i++)
            {
                Px1.Add(i);
                Py1.Add(0);
                Pn1.Add(0);
            }
            curveArrCreated = false;
            CreationTimeStamp = DateTime.Now;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Method: returns array of x values
        /// </summary>
        public double[] CurveX()
        {
            if (!curveArrCreated) { CreateCurveArr(); }
            return curveX.ToArray();
        }
        public double[] CurveLogX()
        {
            if (!curveArrCreated) { CreateCurveArr(); }
            double[] temp = new double[curveX.Count];
            for (int i = 0; i < curveX.Count; i++)
            {
                temp[i] = Math.Log10(curveX[i]); 
            }
            return temp;
        }
        /// <summary>
        /// Method: Returns array of y values
        /// </summary>
        public double[] CurveY()
        {
            if (!curveArrCreated) { CreateCurveArr(); }
            return curveY.ToArray ();
        }
        public double[] CurveW()
        {
            if (!curveArrCreated) { CreateCurveArr(); }
            return curveW.ToArray();
        }

        public void AddNextPhotonACF(long tnew)
        {
            N1++;
            N2++;
            tmax1 = tnew;
            tmax2 = tnew;
            if (tmin1 == 0) {tmin1 = tnew;}
            if (tmin2 == 0) {tmin2 = tnew;}

            //// *** FCS part
            CorrPhotFifo(tnew);
            // Enqueued after correlating, so the photon is never paired with itself; equal time
            // tags still count at lag 0.
            EnqueuePhotFifo(tnew);

            // *** calculation over all cascades
            if (tnew - tbintree >= bintree[0].width)
            {
                long temp;
                // Number of whole finest bins elapsed since tbintree. Example: width 8, tbintree
                // 0, tnew 27 gives 3, tbintree moves to 24, the filled bin is pushed, then two
                // empty bins.
                temp = tnew - tbintree;
                temp = temp / bintree[0].width;
                tbintree = tbintree + temp * bintree[0].width;
                if (newbin1 > DebugMaxPhotonsPerBin) { DebugMaxPhotonsPerBin = newbin1; }

                UpdateBinTreeAcf(newbin1);
                newbin1 = 0;
                for (int i = 0; i < temp -1; i++)
                {
                    UpdateBinTreeAcf(0);
                }
            }

            // Counted after any flush, so the photon lands in the bin that starts at the new
            // tbintree.
            newbin1++;
        }

        /// <summary>
        /// Channel-1 photons are paired only with queued channel-2 tags, so Py1 holds counts at lag
        /// t1-t2 with channel 2 earlier. Both channels share tbintree, so their calls must be
        /// interleaved in time order.
        /// </summary>
        public void AddNextPhotonCh1(long tnew)
        {
            isCcf = true;
            N1++;
            tmax1 = tnew;
            if (tmin1 == 0) { tmin1 = tnew; }

            //// *** FCS part
            CorrPhotFifo(tnew);
        
            // *** calculation over all cascades
            if (tnew - tbintree >= bintree[0].width)
            {
                long temp;
                temp = tnew - tbintree;
                temp = temp / bintree[0].width;
                tbintree = tbintree + temp * bintree[0].width;
                if (newbin1 > DebugMaxPhotonsPerBin) { DebugMaxPhotonsPerBin = newbin1; }

                UpdateBinTreeCcf(newbin1, newbin2);
                newbin1 = 0;
                newbin2 = 0;
                for (int i = 0; i < temp - 1; i++)
                {
                    UpdateBinTreeCcf(0,0);
                }
            }

            newbin1++;
        }
        public void AddNextPhotonCh2(long tnew)
        {
            isCcf = true;
            N2++;
            tmax2 = tnew;
            if (tmin2 == 0) { tmin2 = tnew; }

            //// *** FCS part
            EnqueuePhotFifo(tnew);
            
            // *** calculation over all cascades
            if (tnew - tbintree >= bintree[0].width)
            {
                // Same bin flush as channel 1; whichever channel first crosses the boundary pushes
                // both counters together.
                long temp;
                temp = tnew - tbintree;
                temp = temp / bintree[0].width;
                tbintree = tbintree + temp * bintree[0].width;
                if (newbin1 > DebugMaxPhotonsPerBin) { DebugMaxPhotonsPerBin = newbin1; }

                UpdateBinTreeCcf(newbin1, newbin2);
                newbin1 = 0;
                newbin2 = 0;
                for (int i = 0; i < temp - 1; i++)
                {
                    UpdateBinTreeCcf(0, 0);
                }
            }

            newbin2++;
        }
        
        /// <summary>
        /// Method: to calculate short-time correlation of a new photon with the queued photons
        /// </summary>
        /// <param name="tnew"></param>
        private void CorrPhotFifo(long tnew)
        {
            long temp;
            foreach (long item in photfifo)
            {
                temp = tnew - item;
                // Only lags up to the last Px1 entry are counted; temp must be non-negative, so an
                // earlier time tag than a queued one would index out of range.
                if (temp <= Px1.Last())
                {
                    Py1[(int)temp]++;
                }
            }
        }
        private void EnqueuePhotFifo(long tnew)
        {
            // *** enqueue new photon event at the end of queue
            if (photfifo.Count > 0) { photfifoLength = photfifoLength + tnew - photfifo.Last(); }
            else { photfifoLength = 0; }
            photfifo.Enqueue(tnew);
            // *** keep enqueue as small as required for calculation, dequeue time tags that become needless
            while (photfifoLength > Px1.Last())
            {
                // Drops the oldest tags until the span fits the largest short lag, since older
                // tags can no longer pair with new photons. The span shrinks by the gap between
                // the removed tag and the new head.
                long temp;
                temp = photfifo.Dequeue();
                if (photfifo.Count > 0) { photfifoLength = photfifoLength - photfifo.Peek() + temp; }
                else { photfifoLength = 0; }
            }
        }
        private void New_CreateCurveArr()
        {
            this.RunWorkerAsync();
        }
        private void CreateCurveArr()
        {
            // Capacity estimate only: binsPerCasc points per cascade plus the cascWeld levels of
            // the FIFO pass.
            List<long> Px = new List<long>(binsPerCasc * (bintree.Count + cascWeld));
            List<double> Py = new List<double>(binsPerCasc * (bintree.Count + cascWeld));
            List<int> Pnn = new List<int>(binsPerCasc * (bintree.Count + cascWeld));
            List<long> Pww = new List<long>(binsPerCasc * (bintree.Count + cascWeld));


            // // *** Take care of data from lower cascade (1) not present in the bintree
            int idxOffs = binsPerCasc;
            int prevsatcur = 0;
            int k = 1;
            int corr;
            int idx;
            // Groups the fine lags multi-tau style: binsPerCasc single lags, then binsPerCasc/2
            // groups of 2, 4 and so on. Example with 16 bins and width 8: 16+16+32 entries use all
            // 64 Px1 lags. Px stores each group's first lag and Pww its size.
            while (prevsatcur < Px1.Count)
            {
                //// catch from level 1
                for (idx = 0; idx < idxOffs; idx++)
                {
                    corr = 0;
                    Px.Add(Px1[prevsatcur]);
                    Pww.Add(k);
                    for (int i = 0; i < k; i++)
                    {
                        corr += Py1[prevsatcur];
                        prevsatcur++;
                    }
                    Py.Add(corr);
                    Pnn.Add(corr);
                }
                k <<= 1;
                // After this loop idxOffs is binsPerCasc/2, so cascade 0 contributes only its
                // upper half, starting at lag binsPerCasc*width/2 where the FIFO lags end.
                idxOffs = binsPerCasc >> 1;
            }

            int loop;
            // // *** Move data from bintree into already created arrays
            for (loop = 0; loop < bintree.Count; loop++)
            {
                for (idx = idxOffs; idx < binsPerCasc; idx++)
                {
                    Px.Add(idx * bintree[loop].width);
                    Py.Add(bintree[loop].corr[idx]);
                    Pnn.Add(bintree[loop].ncorr[idx]);
                    Pww.Add(bintree[loop].width);
                }
                // Each higher cascade also skips its lower half, whose lags the cascade below
                // already covered at half the width.
                idxOffs = binsPerCasc >> 1;
            }

            // // *** Generate curveX and curveY from corr and ncorr values
            curveX = new List<double>(Px.Count);
            curveY = new List<double>(Px.Count);
            curveW = new List<double>(Px.Count);
            long tempsteps;
            // Product of both channels' mean count rates per time unit; this is the expected pair
            // density for uncorrelated photons.
            double F1 = (double)N1 / (tmax1 - tmin1) * (double)N2 / (tmax2 - tmin2);
            // Lags longer than a quarter of the shorter measurement duration are dropped, along
            // with lag 0, points without data and points outside TauMin_ms..TauMax_ms.
            long doFCStau = Math.Min(tmax1 - tmin1,tmax2 - tmin2);
            for (int i = 0; i < Px.Count; i++)
            {
                if (Px[i] > 0 & Px[i] <= doFCStau / 4 & Pnn[i] > 0 && Px[i] * timeBase_ms >= curveXmin & Px[i] * timeBase_ms <= curveXmax)
                {
                    curveX.Add(Px[i] * timeBase_ms);
                    tempsteps = Math.Min(tmax1 - tmin1, tmax2 - tmin2 - Px[i]);
                    // Dividing the summed products by the overlap length, the group width and F1
                    // turns them into G(tau); uncorrelated data gives about 1, so subtracting 1
                    // centres it on 0.
                    curveY.Add(Py[i] / tempsteps / Pww[i] / F1 - 1);
                    // Weights are each point's nonzero-product count relative to the mean over all
                    // collected points, filtered ones included.
                    curveW.Add((double)Pnn[i] / Pnn.Sum() * Pnn.Count);
                }
            }
            curveArrCreated = true;
        }
        /// <summary>
        /// Method: background work, reports progress and marks curve arrays as created
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            ReportProgress(0, "init...");

            // Cancellation is checked once, between the two progress reports.
            if (CancellationPending) { e.Cancel = true; }

            if (!e.Cancel)
            {
                  ReportProgress(100, "Done");
                  e.Result = null;
                  curveArrCreated = true;
            }
        }

        /// <summary>
        /// Method: to refresh the correlation information in bintree after adding a new photon.
        /// </summary>
        /// <param name="newbin"></param>
        private void UpdateBinTreeAcf(int newbin)
        {
            BinTreeCascade tlBT = null;

            // Bin value pushed into the current cascade; after each pair completes it becomes that
            // pair's sum for the next cascade.
            double tbin = newbin;
            // Lag index to start correlating from; 0 for cascade 0, binsPerCasc/2 above, since
            // lower lags there repeat the finer cascade.
            int mdp = 0;

            // // *** Bintree Algorithm 
            int k = 0;
            while (k < bintree.Count)
            {
                // local bintree object
                tlBT = bintree[k];

                // update circular array
                tlBT.offs--;
                if (tlBT.offs < 0)
                {
                    tlBT.offs = tlBT.offs + binsPerCasc;
                }
                // offs moves backward, so the bin pushed j steps earlier sits at (offs+j) mod
                // binsPerCasc, and index j is lag j in this cascade's width.
                tlBT.shift[tlBT.offs] = tbin;

                // update correlation array
                if (tbin > 0)
                {
                    int idx2 = tlBT.offs + mdp;
                    for (int idx1 = mdp; idx1 < binsPerCasc; idx1++)
                    {
                        if (idx2 >= binsPerCasc) { idx2 = idx2 - binsPerCasc; }
                        if (tlBT.shift[idx2] > 0)
                        {
                            // Adds the product of the new bin and the bin j steps older to
                            // corr[j]; ncorr counts only nonzero products. An empty new bin adds
                            // nothing, hence the tbin>0 guard.
                            tlBT.corr[idx1] = tlBT.corr[idx1] + tbin * tlBT.shift[idx2];
                            tlBT.ncorr[idx1]++;
                        }
                        idx2++;
                    }
                }

                // update and clock accumulator
                tlBT.acc1 = tlBT.acc1 + tbin;
                // Every second bin the pair sum moves to the next cascade and the loop continues;
                // otherwise higher cascades wait and the loop stops.
                tlBT.nacc++;
                if (tlBT.nacc == 2)
                {
                    tbin = tlBT.acc1;
                    tlBT.acc1 = 0;
                    tlBT.nacc = 0;
                    mdp = binsPerCasc >> 1;
                    k++;
                    if (k == bintree.Count)
                    {
                        // A new cascade at double width is appended when the top one completes a
                        // pair, so the tree grows with measurement length.
                        bintree.Add(new BinTreeCascade(binsPerCasc, tlBT.width << 1));
                    }
                }
                else { break; }
            }
        }
        private void UpdateBinTreeCcf(int newbin1, int newbin2)
        {
            BinTreeCascade tlBT = null;
            double tbin1 = newbin1;
            double tbin2 = newbin2;
            int mdp = 0;

            // // *** Bintree Algorithm 
            int k = 0;
            while (k < bintree.Count)
            {
                // local bintree object
                tlBT = bintree[k];

                // update circular array
                tlBT.offs--;
                if (tlBT.offs < 0) { tlBT.offs = tlBT.offs + binsPerCasc; }
                // Only channel 2 goes into the shift register, so corr[j] sums channel-1 bins
                // times channel-2 bins j steps older, matching the FIFO pairing order.
                tlBT.shift[tlBT.offs] = tbin2;

                // update correlation array
                if (tbin1 > 0)
                {
                    int idx2 = tlBT.offs + mdp;
                    for (int idx1 = mdp; idx1 < binsPerCasc; idx1++)
                    {
                        if (idx2 >= binsPerCasc) { idx2 = idx2 - binsPerCasc; }
                        if (tlBT.shift[idx2] > 0)
                        {
                            tlBT.corr[idx1] = tlBT.corr[idx1] + tbin1 * tlBT.shift[idx2];
                            tlBT.ncorr[idx1]++;
                        }
                        idx2++;
                    }
                }

                // update and clock accumulator -> give also info about power nacc -> next level is mdp is acc is done filling
                tlBT.acc1 = tlBT.acc1 + tbin1;
                tlBT.acc2 = tlBT.acc2 + tbin2;
                tlBT.nacc++;
                if (tlBT.nacc == 2)
                {
                    tbin1 = tlBT.acc1;
                    tbin2 = tlBT.acc2;
                    tlBT.acc1 = 0;
                    tlBT.acc2 = 0;
                    tlBT.nacc = 0;
                    mdp = binsPerCasc >> 1;
                    k++;
                    if (k == bintree.Count)
                    {
                        bintree.Add(new BinTreeCascade(binsPerCasc, tlBT.width << 1));
                    }
                }
                else { break; }
            }
        }

        public void StopCalcDuration()
        {
            // Pushes the partly filled current bin so the last photons reach the tree; call after
            // the last photon and before reading the curve.
            if (isCcf) UpdateBinTreeCcf(newbin1, newbin2);
            else UpdateBinTreeAcf(newbin1);
            // Measured as wall-clock time since construction, not as processor time.
            CpuTime = DateTime.Now - CreationTimeStamp;
        }
        
    }
}
