/*
 * Exports a list of time ranges from photon data files to tab-separated text files on a
 * BackgroundWorker thread. ExportBurstsAsTxt stores the list and the two output flags, sets the
 * tool and starts the worker. OnDoWork then loads each item's file through SetFile, which replaces
 * dataFile and photonHandling, and writes a binned count file, a per-photon timestamp file, or
 * both. The bin width, time trace, noise and lifetime settings given to the constructor are reused
 * for every file. OnRunWorkerCompleted resets the tool so that a later run must go through
 * ExportBurstsAsTxt again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.IO;
            
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.Utilities
    {
    public class ProjectItemUtilities : System.ComponentModel.BackgroundWorker
        {
        /// <summary>
        /// Chooses what OnDoWork does; with None it does no export and only reports completion.
        /// </summary>
        private enum availableTools
            {
            None,
            ExportTimeTraceRange
            }

        /// <summary>
        /// Set by ExportBurstsAsTxt before the worker starts and reset to None in
        /// OnRunWorkerCompleted.
        /// </summary>
        private availableTools selectedTool;
        /// <summary>
        /// Both objects are replaced on every SetFile call, so they always describe the file of the
        /// item currently being exported.
        /// </summary>
        private PhotonHandling photonHandling;
        private ClassSpcFile dataFile;
        /// <summary>
        /// Bin width in microseconds, passed to PrepaireBinStream for every binned export.
        /// </summary>
        private int timeBin_us;

        private TimeTraces paramTimeTraces;
        private ConfigNoiseCorrection paramNoiseCorrection;
        private LifetimeCorrectionList paramLifetimeCorrection;

        /// <summary>
        /// Assigned on the calling thread and read by OnDoWork on the worker thread.
        /// </summary>
        private List<TimetraceRange> projectItemList;
        private bool binStream;
        private bool photStream;

        /// <summary>
        /// Enables progress reports and cancellation, which OnDoWork relies on.
        /// </summary>
        public ProjectItemUtilities(int                     timeBin_us,
                                    TimeTraces               paramTimeTraces,
                                    ConfigNoiseCorrection    paramNoiseCorrection,
                                    LifetimeCorrectionList   paramLifetimeCorrection )
            {
            this.timeBin_us = timeBin_us;
            this.paramTimeTraces = paramTimeTraces;
            this.paramNoiseCorrection = paramNoiseCorrection;
            this.paramLifetimeCorrection = paramLifetimeCorrection;
            photonHandling = null;
            dataFile = null;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            selectedTool = availableTools.None;
            }

        /// <summary>
        /// Throws FileLoadException if the index files are missing. photonHandling is cleared
        /// first, so after that throw it is null rather than tied to the previous file. The new
        /// PhotonHandling takes its time base and micro time resolution from the loaded file.
        /// </summary>
        public void SetFile( string filename )
            {
            dataFile = new ClassSpcFile( filename, Const.RouterChannelMax, Const.TimeTraceCountMax );
            photonHandling = null;
            if ( !dataFile.AreIndexFilesCreated() )
                throw new FileLoadException( "Index file is not yet created!", filename );
            dataFile.ReadIndexFiles();
            photonHandling = new PhotonHandling( dataFile.MacroTimeBase_us,
                                                 dataFile.MicroTimeResol,
                                                 dataFile.MicroTimeBinWidth_ns,
                                                 paramLifetimeCorrection );
            }

        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
        /// already busy.
        /// </summary>
        public void ExportBurstsAsTxt( List<TimetraceRange> projectItemList, bool binnedTxt, bool photonTxt )
            {
            this.projectItemList = projectItemList;
            selectedTool = availableTools.ExportTimeTraceRange;
            binStream = binnedTxt;
            photStream = photonTxt;
            RunWorkerAsync();
            }

        /// <summary>
        /// Loads the photons of the range and builds the binned stream before the output file is
        /// opened.
        /// </summary>
        private void ExportTimeTraceRangeBinned( string filename, double startTime_ms, double stopTime_ms )
            {
            dataFile.UpdatePhotonArr( photonHandling, startTime_ms, stopTime_ms );
            photonHandling.PrepaireBinStream( timeBin_us, paramTimeTraces, paramNoiseCorrection );
            photonHandling.ProcessBinStream();

            using ( TextWriter tw = new StreamWriter( filename ) )
                {
                /// update limits
                int nTimeBin = (int)Math.Truncate( startTime_ms / photonHandling.TimeBin_ms );

                // Stops the export at the end of the data covered by the index files.
                if ( stopTime_ms > dataFile.IdxFileMaxX_ms )
                    stopTime_ms = dataFile.IdxFileMaxX_ms;

                double rangeStart_ms = startTime_ms;
                double rangeStop_ms = stopTime_ms;

                /// Write header
                String line = "time [ms]";
                // Writes a column only for traces with at least one router. Names use the list
                // index plus one, so skipped traces leave gaps such as Trace1, Trace3.
                for ( int i = 0; i < paramTimeTraces.TimeTraceList.Count; i++ )
                    {
                    if ( paramTimeTraces.TimeTraceList[i].RouterList.Count > 0 )
                        line += "\tTrace" + ( i + 1 ).ToString( CultureInfo.InvariantCulture );
                    }
                tw.WriteLine( line );

                /// Cache if needed
                if ( rangeStart_ms < photonHandling.CacheStart_ms
                    || rangeStop_ms > photonHandling.CacheStop_ms )
                    dataFile.UpdatePhotonArr( photonHandling, rangeStart_ms, rangeStop_ms );

                /// write lines
                double[] binnedCounts;
                // Writes rows until a bin would start at or after the stop time. A start of 12.5
                // ms, a stop of 15 ms and 1 ms bins give rows 12, 13 and 14.
                while ( ( nTimeBin * photonHandling.TimeBin_ms ) < stopTime_ms )
                    {
                    /// get line
                    binnedCounts = dataFile.GetTimetraceBin( photonHandling, nTimeBin, 1, ref rangeStart_ms, ref rangeStop_ms, paramTimeTraces, paramNoiseCorrection );

                    line = ( nTimeBin * photonHandling.TimeBin_ms ).ToString( CultureInfo.InvariantCulture );
                    // Applies the same router filter as the header, keeping each value under its
                    // own column, as long as binnedCounts follows the order of TimeTraceList.
                    for ( int i = 0; i < binnedCounts.Length; i++ )
                        {
                        if ( paramTimeTraces.TimeTraceList[i].RouterList.Count > 0 )
                            line += "\t" + binnedCounts[i].ToString( CultureInfo.InvariantCulture );
                        }
                    tw.WriteLine( line );

                    /// update nTimeBin
                    nTimeBin++;
                    }
                }
            }

        /// <summary>
        /// Writes a header block describing the source and tick sizes, then one line per photon and
        /// trace it belongs to.
        /// </summary>
        private void ExportTimeTraceRangeTimeStamps( string filename, double startTime_ms, double stopTime_ms )
            {
            using ( TextWriter tw = new StreamWriter( filename ) )
                {
                /// auto crop
                if ( stopTime_ms > dataFile.IdxFileMaxX_ms )
                    stopTime_ms = dataFile.IdxFileMaxX_ms;

                bool inTimeTrace;
                StringBuilder text = new StringBuilder( "Source file =\t" );
                text.Append( dataFile.FilenameSet );
                tw.WriteLine( text );
                text = new StringBuilder( "Time range Start [ms] =\t" );
                text.Append( startTime_ms.ToString( CultureInfo.InvariantCulture ) );
                tw.WriteLine( text );
                text = new StringBuilder( "Time range width [ms] =\t" );
                text.Append( ( stopTime_ms - startTime_ms ).ToString( CultureInfo.InvariantCulture ) );
                tw.WriteLine( text );
                text = new StringBuilder( "Macrotime_Ticks [ns] =\t" );
                text.Append( ( dataFile.MacroTimeBase_us * 1000.0 ).ToString( CultureInfo.InvariantCulture ) );
                tw.WriteLine( text );
                text = new StringBuilder( "Microtime_Ticks [ns] =\t" );
                text.Append( dataFile.MicroTimeBinWidth_ns.ToString( CultureInfo.InvariantCulture ) );
                tw.WriteLine( text );
                text = new StringBuilder( "Macrotime [ticks]\tMicrotime [ticks]\tRouter\tTrace" );
                tw.WriteLine( text );

                //check cache start and stop
                if ( startTime_ms < photonHandling.CacheStart_ms
                    || stopTime_ms > photonHandling.CacheStop_ms )
                    dataFile.UpdatePhotonArr( photonHandling, startTime_ms, stopTime_ms );

                // ms times 1000 gives µs, which is divided by the macro tick length in µs. For
                // example, 2 ms with 0.05 µs ticks gives 40000 ticks. Truncation keeps whole ticks
                // only.
                long startTime_ticks = (long)Math.Truncate( startTime_ms * 1000.0 / dataFile.MacroTimeBase_us );
                long stopTime_ticks = (long)Math.Truncate( stopTime_ms * 1000.0 / dataFile.MacroTimeBase_us );

                // Scans the whole cached photon array and keeps photons whose macro time lies
                // within both limits, inclusive.
                for ( int i = 0; i < photonHandling.Count; i++ )
                    {
                    /// looking for valid range
                    if ( photonHandling.PhotonArr[i].MacroTime_ticks >= startTime_ticks &
                        photonHandling.PhotonArr[i].MacroTime_ticks <= stopTime_ticks )
                        {
                        // A photon that matches several traces is written once per trace. Here the
                        // trace number is zero-based, unlike the Trace1 style headers of the
                        // binned file.
                        inTimeTrace = false;
                        for ( int nTimeTrace = 0; nTimeTrace < paramTimeTraces.TimeTraceList.Count; nTimeTrace++ )
                            {
                            if ( photonHandling.IsCurrentPhotonInTimeTrace( photonHandling.PhotonArr[i], nTimeTrace ) )
                                {
                                inTimeTrace = true;
                                text = new StringBuilder( string.Empty );
                                text.Append( photonHandling.PhotonArr[i].MacroTime_ticks.ToString( CultureInfo.InvariantCulture ) );
                                text.Append( "\t" );
                                text.Append( photonHandling.PhotonArr[i].MicroTime_ticks.ToString( CultureInfo.InvariantCulture ) );
                                text.Append( "\t" );
                                text.Append( photonHandling.PhotonArr[i].RouterChannel.ToString( CultureInfo.InvariantCulture ) );
                                text.Append( "\t" );
                                text.Append( nTimeTrace.ToString( CultureInfo.InvariantCulture ) );
                                tw.WriteLine( text );
                                }
                            }

                        // Photons in the range that match no trace are still written, with -1 as
                        // the trace.
                        if ( !inTimeTrace )
                            {
                            text = new StringBuilder( string.Empty );
                            text.Append( photonHandling.PhotonArr[i].MacroTime_ticks.ToString( CultureInfo.InvariantCulture ) );
                            text.Append( "\t" );
                            text.Append( photonHandling.PhotonArr[i].MicroTime_ticks.ToString( CultureInfo.InvariantCulture ) );
                            text.Append( "\t" );
                            text.Append( photonHandling.PhotonArr[i].RouterChannel.ToString( CultureInfo.InvariantCulture ) );
                            text.Append( "\t" );
                            text.Append( "-1" );
                            tw.WriteLine( text );
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Runs on the worker thread. Cancellation is checked only before each item, so a file that
        /// is already being written is finished first.
        /// </summary>
        protected override void OnDoWork( DoWorkEventArgs e )
            {
            /// ***** Export a list of TimetraceRange *****
            if ( selectedTool == availableTools.ExportTimeTraceRange )
                {
                ReportProgress( 0, "init..." );
                int progressValue;
                string filenameBase;
                for ( int i = 0; i < projectItemList.Count; i++ )
                    {
                    if ( CancellationPending )
                        {
                        e.Cancel = true;
                        return;
                        }

                    // Progress is the share of items started before this one. For i = 1 of 4 items
                    // it is 25%.
                    progressValue = (int)Math.Truncate( (double)i / projectItemList.Count * 100.0 );
                    ReportProgress( progressValue, "Export " + projectItemList.Count.ToString() + " Burst(s)... (" + progressValue.ToString() + "%)" );
                    // Reloads the file for every item, even when consecutive items share a file.
                    // An exception here ends the loop and is handed to RunWorkerCompleted by the
                    // BackgroundWorker.
                    SetFile( projectItemList[i].Filename );
                    // Output files go next to the source file, with the 1-based list position
                    // appended. Item 3 of data.spc becomes data_Burst3, then _Bin.txt or
                    // _Phot.txt.
                    filenameBase = Path.GetDirectoryName( dataFile.FilenameSet ) +
                                   Path.DirectorySeparatorChar +
                                   Path.GetFileNameWithoutExtension( dataFile.FilenameSet );
                    filenameBase += "_Burst" + ( i + 1 ).ToString();

                    // The stop time is the start plus the width of the range.
                    if ( binStream )
                        ExportTimeTraceRangeBinned( filenameBase + "_Bin.txt",
                                                    projectItemList[i].Start_ms,
                                                    projectItemList[i].Start_ms + projectItemList[i].Width_ms );

                    if ( photStream )
                        ExportTimeTraceRangeTimeStamps( filenameBase + "_Phot.txt",
                                                        projectItemList[i].Start_ms,
                                                        projectItemList[i].Start_ms + projectItemList[i].Width_ms );
                    }
                }

            /// if not cancelled
            if ( !e.Cancel )
                {
                // Reached after a full loop or when no tool was selected; a cancelled run returns
                // earlier and sends no "Done" report.
                ReportProgress( 100, "Done" );
                e.Result = null; /// return value  
                }
            }

        /// <summary>
        /// The base call raises RunWorkerCompleted first, so handlers still see the export tool
        /// selected; the reset follows.
        /// </summary>
        protected override void OnRunWorkerCompleted( RunWorkerCompletedEventArgs e )
            {
            base.OnRunWorkerCompleted( e );
            selectedTool = availableTools.None;
            }
        }
    }
