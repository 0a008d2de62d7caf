/*
 * Loads photon-counting measurements described by one or more setup (.set) files and their binary
 * or text data (.spc) files. It builds one index (.idx) file per module, holding seek points every
 * 1024 photons and per-channel micro-time histograms, and serves photons either for a time window
 * or as one merged stream. The constructor resolves the module files and reads the first module's
 * setup, which fixes the card type, measurement mode, time base and overflow size that every later
 * decode uses. Index files must be written by CreateIndexFiles and loaded by ReadIndexFiles before
 * UpdatePhotonArr, GetTimetraceBin or ResetPhotonStream/GetNextPhoton can deliver photons. The
 * constructor and the photon reader catch exceptions into ErrorText, and a set HasError stops
 * further batch reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Burst_Analyzer.DataFileHandling;

namespace Burst_Analyzer
{
    /// <summary>
    /// One instance per opened measurement. The decoders rely on modulType, measMode, sysParams,
    /// SpcDataItemRaw, macroTimeBase_us and MTOV_ticks having been set by the constructor, and
    /// these come from the first module only.
    /// </summary>
    public class ClassSpcFile
    {
        #region public member variables
        /// <summary>
        /// Maps parameter names to boxed values. It is filled from the SYS_PARA section of a binary
        /// setup, or from the key=value lines of a text setup plus derived typed keys. Readers must
        /// cast to the exact stored type (int, uint, long, double, bool, char or string), because
        /// unboxing to any other type throws.
        /// </summary>
        public readonly System.Collections.Hashtable sysParaList;

        /// <summary>
        /// One entry per module, in listFilenameIdx order, rebuilt by ReadIndexFiles; entries for
        /// missing index files are kept but inactive, so the positions still line up with
        /// indexCharts and listPhotons.
        /// </summary>
        public List<IndexFile> indexFiles;
        /// <summary>
        /// Per-module intensity chart; the constructor creates one per module and ReadIndexFiles
        /// fills its X (ms) and Y (photons per ms) arrays, one point per index block.
        /// </summary>
        public List<IndexChart> indexCharts;
        /// <summary>
        /// Union of router channels over all modules, sorted by channel number after
        /// ReadIndexFiles; a channel present in several modules holds the histogram of the last
        /// module that had it.
        /// </summary>
        public List<IndexFileRouterChannel> listRouterChannel;
        #endregion //public member variables

        #region private member variables
        /// <summary>
        /// Sum of maxNumberOfRouterChannels over all modules, added only after each module's setup
        /// has been read.
        /// </summary>
        private int routerChannelCount;
        private int timeTraceCount;

        private short revision;
        private string setupInfo;
        private string setupParam;

        private string modulText;
        /// <summary>
        /// Card type code that selects the record layout in SpcFileOpen and SpcFileReadDataItem. It
        /// comes from the three digits after an SPC/DPC marker in the setup info text, is 999 for
        /// text setups, and stays 0 when no marker is found.
        /// </summary>
        private int modulType;
        /// <summary>
        /// SP_MODE for binary setups or FileVersion for text setups; together with modulType it
        /// selects record size and decoder.
        /// </summary>
        private int measMode;
        /// <summary>
        /// Length of one macro-time tick in microseconds. It comes from the text setup's
        /// MacrotimeTicks, or for binary data from the first record of the .spc file read in
        /// SpcFileOpen.
        /// </summary>
        private double macroTimeBase_us;
        /// <summary>
        /// Macro-time ticks per overflow; every reader builds macro time as overflowCount *
        /// MTOV_ticks + record MT, so this must match the bit width of MT in the record layout.
        /// </summary>
        private int MTOV_ticks;
        /// <summary>
        /// Typed copy of the setup parameters, rebuilt whenever a setup is parsed.
        /// </summary>
        private SysParams sysParams;
        private long[] timeTracesPerRouterChannel;

        /// <summary>
        /// Only card type 630 updates this: while the previous record carried the MTOV flag,
        /// SpcFileReadPhoton does not count overflows from the current record.
        /// </summary>
        private bool lastPhoInvalidAndMTOV;

        /// <summary>
        /// Last record seen on the reference channel in multiscaler mode 138; the micro time of
        /// following photons is measured from its MT.
        /// </summary>
        private SpcDataItem aDataItemSync;

        /// <summary>
        /// Look-ahead queue for DPC TCSPC FIFO decoding: records read past the current photon while
        /// searching for the next channel-12 record wait here for later calls.
        /// </summary>
        private List<SpcDataItem> multiPhotonArr;

        /// <summary>
        /// Record buffer whose length (4 or 6 bytes, set in SpcFileOpen) is the record size for
        /// every later read; a null value after a branch of SpcFileOpen means the mode was not
        /// recognized there.
        /// </summary>
        private byte[] SpcDataItemRaw;

        private string filenameCaption;
        private List<string> listFilenameSet; //Filenames of the *.set - files overall channels
        private List<string[]> listFilenameSpc; //List for Filenames of the *.spc files of all modules used, the first index is the module index
        private List<string> listFilenameIdx; //List for Filenames of the *.idx files of all modules used, the index is the module index
        /// <summary>
        /// Per-module photon buffers, last filled by UpdatePhotonArr for the current time window.
        /// </summary>
        private List<PhotonStream> listPhotons;

        string errorText;		//text in case of error
        /// <summary>
        /// Kept in step with ErrorText by its setter: true exactly when ErrorText is not empty.
        /// </summary>
        bool hasError;

        /// <summary>
        /// Set once by UpdateMergedIndexChart and not reset anywhere in this class, so the four
        /// range properties keep the values computed at their first access.
        /// </summary>
        private bool mergedIndexChartUpdated;
        private double idxFileMinX, idxFileMaxX; //minimum and maximum of the time in ms from the .idx-file
        private double idxFileMinY, idxFileMaxY; //minimum and maximum of the intensity in cpms from the .idx-file
        bool mtovError;
        #endregion //private member variables
        
        #region public properties
        public short Revision
        {
            get { return this.revision; }
        }

        public string SetupInfoText
        {
            get { return this.setupInfo; }
        }

        public string SetupParamText
        {
            get { return this.setupParam; }
        }

        public string ModulText
        {
            get { return this.modulText; }
        }

        public string FilenameCaption
        {
            get { return this.filenameCaption; }
        }

        /// <summary>
        /// First module's setup file name, or null when the list was never created.
        /// </summary>
        public string FilenameSet
        {
            get
            {
                if(listFilenameSet!=null)
                {
                    return this.listFilenameSet[0];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Joins all module setup names with '\n' and no trailing separator, e.g. a.set and b.set
        /// give "a.set\nb.set"; an empty list gives an empty string.
        /// </summary>
        public string FilenamesSet
        {
            get
            {
                if(listFilenameSet!=null)
                {
                    string filenames=String.Empty;
                    for (int i=0; i < listFilenameSet.Count; i++)
                    {
                        filenames += listFilenameSet[i];
                        if(i<listFilenameSet.Count-1) filenames += '\n';
                    }
                    return filenames;
                }
                else
                {
                    return null;
                }
            }
        }

        public int ModulType
        {
            get { return this.modulType; }
        }

        public int MeasMode
        {
            get { return this.measMode; }
        }

        /// <summary>
        /// Number of resolved setup files; when it is above 1, SpcFileReadPhotons replaces each
        /// photon's router channel with its module index.
        /// </summary>
        public int ModuleCount
        {
            get { return this.listFilenameSet.Count; }
        }

        public double MacroTimeBase_us
        {
            get { return this.macroTimeBase_us; }
        }

        /// <summary>
        /// ADC resolution of the first module, which is also the number of micro-time bins and the
        /// histogram length.
        /// </summary>
        public int MicroTimeResol
        {
            get { return this.sysParams.AdcResol; }
        }

        public double MicroTimeBinWidth_ns
        {
            get { return this.sysParams.MicrotimeBinWidth_ns; }
        }

        /// <summary>
        /// The first access to any of the four range properties merges all module charts, and the
        /// result is reused afterwards.
        /// </summary>
        public double IdxFileMinX_ms
        {
            get 
            {
                if(!mergedIndexChartUpdated)
                {
                    UpdateMergedIndexChart();
                }
                return idxFileMinX; 
            }
        }

        public double IdxFileMaxX_ms
        {
            get 
            {
                if (!mergedIndexChartUpdated)
                {
                    UpdateMergedIndexChart();
                }
                return idxFileMaxX; 
            }
        }

        public double IdxFileMinY_cpms
        {
            get 
            {
                if (!mergedIndexChartUpdated)
                {
                    UpdateMergedIndexChart();
                }
                return idxFileMinY; 
            }
        }

        public double IdxFileMaxY_cpms
        {
            get 
            {
                if (!mergedIndexChartUpdated)
                {
                    UpdateMergedIndexChart();
                }
                return idxFileMaxY; 
            }
        }

        /// <summary>
        /// The private setter also updates HasError, so assigning string.Empty clears the error
        /// state.
        /// </summary>
        public string ErrorText
        {
            get { return this.errorText; }
            private set
            {
                this.errorText = value;
                this.hasError = ErrorText != string.Empty;
            }
        }

        public bool HasError
        {
            get { return hasError; }
        }
        #endregion //public properties

        #region constructor
        /// <summary>
        /// Expands the chosen setup file into the module set and records each module's setup, index
        /// and data file names, a chart and a photon buffer. Only the first module's setup is
        /// parsed, and only its first data file is opened to learn the record format. Any exception
        /// stops the loop and lands in ErrorText, which can leave the lists partly filled.
        /// </summary>
        public ClassSpcFile(string filenameSet, int maxNumberOfRouterChannels, int maxNumberOfTimeTraces)
        {
            try
            {
                // Clearing first sets HasError false before any step can fail.
                ErrorText = string.Empty;
                this.sysParaList = new System.Collections.Hashtable();
                this.routerChannelCount = 0;
                this.timeTraceCount = maxNumberOfTimeTraces;
                this.timeTracesPerRouterChannel = new long[routerChannelCount];

                this.listFilenameSet = new List<string>();
                this.listFilenameSpc = new List<string[]>();
                this.listFilenameIdx = new List<string>();
                this.listPhotons = new List<PhotonStream>();

                indexFiles = new List<IndexFile>();
                indexCharts = new List<IndexChart>();
                listRouterChannel = new List<IndexFileRouterChannel>();

                string[] filenameSpc;

                string[] filenameSetArr;
                // Returns only the chosen file when its name carries no _m<digit> module tag.
                CreateSetFilenameArr(filenameSet, out this.filenameCaption, out filenameSetArr);
                if(filenameSetArr.Length==0)
                {
                    throw new FileFormatException("This data file contains no data (no SET-files found).");
                }

                for(int iModule=0; iModule < filenameSetArr.Length; iModule++)
                {
                    listFilenameSet.Add(filenameSetArr[iModule]);
                    // Each index file sits beside its setup file, with the extension changed to
                    // .idx.
                    listFilenameIdx.Add(Path.ChangeExtension(filenameSetArr[iModule], ".idx"));

                    CreateSpcFilenameArr(filenameSetArr[iModule], out filenameSpc);
                    listFilenameSpc.Add(filenameSpc);
                    indexCharts.Add(new IndexChart());
                    listPhotons.Add( new PhotonStream() );

                    if(iModule==0)
                    {
                        // Re-parses the setup that CreateSpcFilenameArr cleared. The open/close of
                        // the first data file runs SpcFileOpen only for its checks and for setting
                        // SpcDataItemRaw, macroTimeBase_us and MTOV_ticks.
                        LoadSetFile(filenameSetArr[iModule]);
                        SpcFileClose(SpcFileOpen(filenameSpc[0]));
                    }

                    // Added after the setup load, so during module 0's LoadBhSetFile this count is
                    // still 0.
                    this.routerChannelCount += maxNumberOfRouterChannels;
                    
                }

                
                
            }//end of try
            catch (Exception ex)
            {
                ErrorText = ex.Message;
            }//end of catch
                       
        }//end of constructor
        #endregion //constructor

        #region Set-File functions
        /// <summary>
        /// Reads the packed 42-byte header from the current stream position. The bytes are copied
        /// into unmanaged memory, marshalled into SetFileHeaderNative, and the header revision is
        /// kept in the revision field.
        /// </summary>
        private SetFileHeaderNative SetFileReadRawHeader(Stream s)
        {
            SetFileHeaderNative setFileHeader;
            int size = Marshal.SizeOf(typeof(SetFileHeaderNative));
            byte[] aRawData0 = new byte[size];
            s.Read(aRawData0, 0, size);
            // The unmanaged buffer is released in finally, even if marshalling throws.
            IntPtr i = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(aRawData0, 0, i, size);
                setFileHeader = (SetFileHeaderNative)Marshal.PtrToStructure(i, typeof(SetFileHeaderNative));
            }
            finally
            {
                Marshal.FreeHGlobal(i);
            }

            revision = setFileHeader.revision;
            return setFileHeader;
        }//end of SetFileReadRawHeader

        /// <summary>
        /// Reads info_length bytes at info_offset, one char per byte, then searches after the first
        /// "Contents" for an "SPC" or "DPC" marker. Seven characters from the marker become
        /// modulText, and the three characters after marker and separator become modulType, e.g.
        /// "SPC-123" gives 123. A DPC match overrides an SPC match. Non-digit characters there make
        /// Convert.ToInt32 throw, which ends construction through ErrorText.
        /// </summary>
        private string SetFileReadInfo(Stream s, SetFileHeaderNative aRawData)
        {
            string infoString = string.Empty;
            byte[] aRawData1 = new byte[aRawData.info_length];
            s.Seek(aRawData.info_offset, SeekOrigin.Begin);
            s.Read(aRawData1, 0, aRawData.info_length);

            for (int i = 0; i < aRawData.info_length; i++)
            {
                infoString += Convert.ToChar(aRawData1[i]).ToString();
            }

            // Stays 0 when no marker is found; SpcFileOpen then rejects the file in its default
            // branch.
            modulType = 0;
            int idx1, idx2;
            idx1 = infoString.IndexOf("Contents", 0);
            if (idx1 > 0)
            {
                idx2 = infoString.IndexOf("SPC", idx1);
                if (idx2 > 0)
                {
                    modulText = infoString.Substring(idx2, 7);
                    modulType = Convert.ToInt32(infoString.Substring(idx2 + 4, 3));
                }
                idx2 = infoString.IndexOf("DPC", idx1);
                if (idx2 > 0)
                {
                    modulText = infoString.Substring(idx2, 7);
                    modulType = Convert.ToInt32(infoString.Substring(idx2 + 4, 3));
                }
            }
            return infoString;
        }//end of SetFileReadInfo

        /// <summary>
        /// Reads setup_length bytes at setup_offs as text, one char per byte, without parsing;
        /// ExtractSetFileSetup parses it later.
        /// </summary>
        private string SetFileReadSetup(Stream s, SetFileHeaderNative aRawData)
        {

            string setupString = string.Empty;
            byte[] aRawData1 = new byte[aRawData.setup_length];
            s.Seek(aRawData.setup_offs, SeekOrigin.Begin);
            s.Read(aRawData1, 0, aRawData.setup_length);

            for (int i = 0; i < aRawData.setup_length; i++)
            {
                setupString += Convert.ToChar(aRawData1[i]).ToString();

            }

            return setupString;

        }//end of SetFileReadSetup
        #endregion //Set - File functions

        /// <summary>
        /// Expands one setup file name into its sibling module files. The full path must end in
        /// _m&lt;digit&gt;, an optional _c&lt;1-3 digits&gt; cycle tag and an optional _&lt;1-3
        /// digits&gt; file tag before "set". A rebuilt pattern keeps the prefix and cycle tag fixed
        /// but lets the module digit vary. Every file in the same directory matching it is
        /// returned, in the order Directory.GetFiles yields them. E.g. run_m1_c2.set groups
        /// run_m0_c2.set and run_m3_c2.set but not run_m1_c3.set.
        /// </summary>
        private void CreateSetFilenameArr(string fileName, out string caption, out string[] filenamesSet)
        {
            
            filenamesSet = new string[0];
            caption = Path.GetFileNameWithoutExtension(fileName);

            #region build .set file name that will crurently displayed
            string setFile = Path.GetFullPath(fileName); //set file of interest

            // Named groups let the code below see which optional tags the chosen file carries.
            string patternMultiFile = @"(?<modules>_m\d)(?<cycles>_c\d{1,3}){0,1}(?<multiFile>_\d{1,3}){0,1}.set$";
            System.Text.RegularExpressions.Match match = Regex.Match(setFile, patternMultiFile);
            // Without a module tag the measurement is treated as a single module.
            if(!match.Groups["modules"].Success)
            {
                filenamesSet = new string[1];
                filenamesSet[0] = setFile;
                caption = Path.GetFileNameWithoutExtension(fileName);
                return;
            }

            StringBuilder pattern = new StringBuilder();
            if (match.Success)
            {
                // add labels
                pattern.Append(Regex.Escape(setFile.Substring(0, match.Index)));
            }
            if (match.Groups["modules"].Success)
            {
                pattern.Append(@"_m\d");
            }
            if (match.Groups["cycles"].Success)
            {
                // The cycle tag is inserted literally, so only files of the same cycle are
                // grouped.
                pattern.Append(@"(?<cycles>"+match.Groups["cycles"].Value+")");
            }
            if (match.Groups["multiFile"].Success)
            {
                // {1} makes a file-number tag required, but any 1-3 digits are accepted, so all
                // numbered files of the module set match.
                pattern.Append(@"(?<multiFile>_\d{1,3}){1}");
            }
            pattern.Append(".set$");

            // Matched against full paths; the chosen file itself is among the results when it
            // exists.
            IEnumerable<string> filterMultiFile = Directory.GetFiles(Path.GetDirectoryName(setFile)).Where(path => Regex.Match(path, pattern.ToString()).Success);

            #endregion //build .set file name that will crurently displayed

            filenamesSet = filterMultiFile.ToArray();
        }//end of CreateSetFilenameArr

        /// <summary>
        /// Derives one module's data file names. With SP_FIF_FNO below 2 it is the setup name with
        /// .spc. Otherwise the last three characters of the setup base name are replaced by numbers
        /// 000 up to SP_FIF_FNO inclusive, and only existing files are kept. E.g. base run_m0_001
        /// with SP_FIF_FNO 3 probes run_m0_000.spc to run_m0_003.spc, in that order.
        /// </summary>
        private void CreateSpcFilenameArr(string filenameSet, out string[] filenameSPC)
        {
            string filename;
            //read SP_FIF_FNO
            int SP_FIF_FNO;
            // An empty table means no setup has been parsed yet, so it is loaded here just for
            // this value.
            if (sysParaList.Count == 0)
            {
                LoadSetFile(filenameSet);
                if (sysParaList.ContainsKey("SP_FIF_FNO"))
                {
                    SP_FIF_FNO = Convert.ToInt32(sysParaList["SP_FIF_FNO"]);
                }
                else
                {
                    SP_FIF_FNO = 1;
                }
                // Cleared so the constructor's following LoadSetFile starts empty, because
                // Hashtable.Add throws on a key that is already present.
                sysParaList.Clear();
            }
            else //load sp_fif_fno from this.sysParaList
            {

                // A missing key gives null, and Convert.ToInt32(null) returns 0, which selects the
                // single-file case below.
                SP_FIF_FNO = Convert.ToInt32(sysParaList["SP_FIF_FNO"]);
            }

            //calculate filename array

            filename = string.Empty;
            if (SP_FIF_FNO < 2)
            {
                filenameSPC = new string[1];
                filenameSPC[0] = Path.ChangeExtension(filenameSet, ".spc");
                return;
            }

            filename = Path.Combine(Path.GetDirectoryName(filenameSet), Path.GetFileNameWithoutExtension(filenameSet));
            filename = filename.Substring(0, filename.Length - 3);

            List<string> listFilenameSPC = new List<string>();

            for (int i = 0; i < SP_FIF_FNO + 1; i++)
            {
                if (File.Exists(filename + i.ToString("D3") + ".spc"))
                {
                    listFilenameSPC.Add(filename + i.ToString("D3") + ".spc");
                }
            }
            filenameSPC = listFilenameSPC.ToArray();
        }//end of CreateSpcFilenameArr

        #region File Open, Close und Read(Data)
        /// <summary>
        /// Picks the parser by the first byte: '*' means a text key=value setup, and anything else
        /// the binary header format. The file is opened only to read that byte.
        /// </summary>
        private void LoadSetFile(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("The data file \"" + Path.GetFileName(filename) + "\" can not be found at the indicated path \"" + Path.GetDirectoryName(filename) + "\".");
            }


            FileStream fs = new FileStream(filename, FileMode.Open);
            int firstChar = fs.ReadByte();
            fs.Close();
            if (firstChar == Convert.ToByte('*'))
            {
                LoadAsciiSetFile(filename);
            }
            else
            {
                LoadBhSetFile(filename);
            }
        }

        /// <summary>
        /// Stores every line after the first as name=value strings, marks the card type as 999 and
        /// derives the typed SP_ keys that SysParams and the decoders expect. A line without '='
        /// makes item[1] throw, a repeated name makes Hashtable.Add throw, and a value containing
        /// '=' keeps only the text before its first '='.
        /// </summary>
        private void LoadAsciiSetFile(string filename)
        {
            
            StreamReader sr = new StreamReader(filename);
            string line = sr.ReadLine(); //skip first lines
            while ((line = sr.ReadLine()) != null)
            {
                string[] item = line.Split('=');
                sysParaList.Add(item[0], item[1]);
            }
            sr.Close();

            // 999 routes this measurement to the text branches of SpcFileOpen, SpcFileReadDataItem
            // and SpcFileReadPhotons.
            modulType = 999;
            revision = Convert.ToInt16(sysParaList["SoftwareVersion"]);
            modulText = Convert.ToString(sysParaList["SoftwareName"]);
            measMode = Convert.ToInt32(sysParaList["FileVersion"]);

            // Typed copies are added because SysParams unboxes these keys directly; numbers are
            // parsed with the invariant culture, so '.' is the decimal separator.
            sysParaList.Add("SP_TAC_R", Double.Parse((string)sysParaList["MicrotimeMax"], NumberStyles.Float, CultureInfo.InvariantCulture));
            sysParaList.Add("SP_PHOT_F", UInt32.Parse((string)sysParaList["TotalNoPhotons"], NumberStyles.Integer, CultureInfo.InvariantCulture));
            sysParaList.Add("SP_ADC_RE", Int32.Parse((string)sysParaList["MicrotimeResol"], NumberStyles.Integer, CultureInfo.InvariantCulture));
            // The literal types matter: SysParams unboxes SP_TAC_G as int and SP_TAC_OF as double.
            sysParaList.Add("SP_TAC_G", 1);
            sysParaList.Add("SP_TAC_OF", 0.0);
            // Micro-time bin width = range / resolution, e.g. MicrotimeMax 5E-08 and
            // MicrotimeResol 4096 give about 1.22E-11, which SysParams scales by 1e9 to about
            // 0.0122 ns.
            sysParaList.Add("SP_TAC_TC", (double)sysParaList["SP_TAC_R"] / (int)sysParaList["SP_ADC_RE"]);

            sysParams = new SysParams(sysParaList);
            // MacrotimeTicks is scaled by 1e6, so a value of 2.5E-08 gives 0.025 µs per tick;
            // MacrotimeOverflow sets the ticks per overflow for text modes that SpcFileOpen leaves
            // alone.
            macroTimeBase_us = Double.Parse((string)sysParaList["MacrotimeTicks"], NumberStyles.Float, CultureInfo.InvariantCulture) * 1E6;
            MTOV_ticks = Int32.Parse((string)sysParaList["MacrotimeOverflow"], NumberStyles.Integer, CultureInfo.InvariantCulture);

        }

        /// <summary>
        /// Reads the binary header, then the info text, which sets modulType and modulText, and
        /// then the setup text, in that order because each needs the header offsets. SYS_PARA
        /// entries are parsed into sysParaList, and SP_MODE becomes the measurement mode.
        /// </summary>
        private void LoadBhSetFile(string filename)
        {

            FileStream fs = new FileStream(filename, FileMode.Open);

            SetFileHeaderNative setFileHeader = SetFileReadRawHeader(fs);
            setupInfo = SetFileReadInfo(fs, setFileHeader);
            setupParam = SetFileReadSetup(fs, setFileHeader);

            ExtractSetFileSetup(setupParam, "SYS_PARA", sysParaList);

            fs.Close();

            // The cast requires SP_MODE to be stored with type letter I.
            measMode = (int)sysParaList["SP_MODE"];
            // Reset so overflow counting starts fresh for this setup.
            lastPhoInvalidAndMTOV = false;

            for (int iRouter = 0; iRouter < this.routerChannelCount; iRouter++)
            {
                timeTracesPerRouterChannel[iRouter] = 0;
            }

        }

        private void ExtractSetFileSetup(string source, string section, Hashtable dest)
        {
            int idxBegin = 0; int idxEnd = 0;
            int idxDataBegin = 0; int idxDataEnd = 0;

            string paramName;
            string paramType;
            string paramValue;

            idxBegin = source.IndexOf(section + "_BEGIN", 0);
            idxEnd = source.IndexOf(section + "_END", 0);

            source = source.Substring(idxBegin, idxEnd - idxBegin);
            idxBegin = source.IndexOf('[', 0);
            // A '[' at position 0 cannot occur, because the cut text begins with the section name.
            while (idxBegin > 0)
            {
                idxDataBegin = source.IndexOf(',', idxBegin);
                idxDataEnd = source.IndexOf(',', idxDataBegin + 1);
                idxEnd = source.IndexOf(']', idxBegin);

                paramName = source.Substring(idxBegin + 1, idxDataBegin - idxBegin - 1);
                paramType = source.Substring(idxDataBegin + 1, idxDataEnd - idxDataBegin - 1);
                paramValue = source.Substring(idxDataEnd + 1, idxEnd - idxDataEnd - 1);

                // A repeated name makes Hashtable.Add throw, and a value that does not parse as
                // its type throws too; both end construction through ErrorText.
                switch (paramType[0])
                {
                    case 'B' :
                        bool rv = (Int32.Parse(paramValue, NumberStyles.Integer, CultureInfo.InvariantCulture) == 0)?false:true;
                        dest.Add(paramName, rv);
                        break;
                    case 'I':
                        int rvi = Int32.Parse(paramValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        dest.Add(paramName, rvi);
                        break;
                    case 'U':
                        uint rvu = UInt32.Parse(paramValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        dest.Add(paramName, rvu);
                        break;
                    case 'L':
                        long rvl = Int64.Parse(paramValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        dest.Add(paramName, rvl);
                        break;
                    case 'F':
                        double rvf = Double.Parse(paramValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                        dest.Add(paramName, rvf);
                        break;
                    case 'C':
                        Char rvc = paramValue[0];
                        dest.Add(paramName, rvc);
                        break;
                    default:
                        dest.Add(paramName, paramValue);
                        break;
                }
                // The search continues after the ']' of the current entry.
                idxBegin = source.IndexOf('[', idxEnd + 1);
            }

            // Rebuilt from sysParaList, which is the table every caller passes as dest. Each SP_
            // key it unboxes must exist with the expected type.
            sysParams = new SysParams(sysParaList);
        }//end of ExtractSetFileSetup


        /// <summary>
        /// Opens a data file, chooses the record size by card type and mode, and reads the first
        /// record, which for these formats carries the macro-time base rather than a photon. The
        /// stream is returned positioned after that header record, or for text mode 1 after the
        /// first line. Unsupported type/mode combinations and flagged header records close the
        /// stream and throw FileFormatException.
        /// </summary>
        private FileStream SpcFileOpen(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            switch (modulType)
            {
                //SPC-130, 140, 150, 830
                case 130:
                case 140:
                case 150:
                case 830:
                    if (measMode == 10 | measMode == 11)
                    {
                        //4 byte
                        SpcDataItemRaw = new byte[4];
                        fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
                        // Bytes 2..0 form a 24-bit value divided by 10000, e.g. 0xF4, 0x01, 0x00 =
                        // 500 gives 0.05 µs per tick.
                        macroTimeBase_us = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0])) / 10.0E3;
                        // The record MT for these cards is 12 bits (see SpcFileReadDataItem), so
                        // one overflow spans 4096 ticks.
                        MTOV_ticks = 4096;
                        if ((SpcDataItemRaw[3] & 4) > 0)
                        {
                            fs.Close();
                            throw new FileFormatException("The file contains diagnostic data and can not be loaded.");
                        }
                        if ((SpcDataItemRaw[3] & 2) > 0)
                        {
                            fs.Close();
                            throw new FileFormatException("The data file contains markers which is not yet supported.");
                        }
                    }
                    if (SpcDataItemRaw == null)
                    {
                        fs.Close();
                        throw new FileFormatException("The measurement mode " + measMode + " of the card type " + modulText + " is not supported.");
                    }
                    break;
                //DPC230
                case 230:
                    if ((measMode == 42) | (measMode == 74) | (measMode == 138))
                    {
                        //DPC230_Tcspc_FIFO =  42
                        //DPC230_MSCAN = 138
                        //DPC230_FIFO = 74
                        SpcDataItemRaw = new byte[4];
                        //Leergut löschen
                        multiPhotonArr = new List<SpcDataItem>();
                        //und einlesen
                        fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
                        //Zeitbasis muss erst ausgelesen werden
                        macroTimeBase_us = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0])) / 1E9;
                        if ((SpcDataItemRaw[3] & 4) > 0)
                        {
                            fs.Close();
                            throw new FileFormatException("The Raw-Bit is set. The file contains test data only and can not be loaded.");
                        }
                        // The header value above is divided by 1E9 to give µs per tick, and MT in
                        // these records is 24 bits (bytes 2..0), so one overflow spans 16777216
                        // ticks.
                        MTOV_ticks = (int)System.Math.Pow(2.0, 24);

                        if(measMode==138)
                        {
                            // A fresh sync record with default fields serves as the reference
                            // until the first reference-channel record is read.
                            aDataItemSync = new SpcDataItem();
                        }


                    }

                    if (SpcDataItemRaw == null)
                    {
                        fs.Close();
                        throw new FileFormatException("The measurement mode " + measMode + " of the card type " + modulText + " is not supported.");
                    }
                    break;
                //SPC-630
                case 630:
                    if ((measMode) == 10)
                    {
                        if (sysParams.AdcResol == 256)
                        {
                            //4 byte
                            SpcDataItemRaw = new byte[4];
                            fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
                            // Up to 27 bits: the low 3 bits of byte 3 sit above bytes 2..0, scaled
                            // by 10000 as for the other cards.
                            macroTimeBase_us = (((SpcDataItemRaw[3] & 7) << 24) + ((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0])) / 10.0E3;
                            // MT in this layout is 17 bits (bit 0 of byte 3 plus bytes 2 and 1),
                            // so 2^17 = 131072 ticks per overflow.
                            MTOV_ticks = 131072;
                        }
                        if (sysParams.AdcResol == 4096)
                        {
                            //6 byte
                            SpcDataItemRaw = new byte[6];
                            fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
                            // In the 6-byte layout only bytes 3 and 2 carry the time base.
                            macroTimeBase_us = (((int)SpcDataItemRaw[3] << 8) + ((int)SpcDataItemRaw[2]))/ 10.0E3;
                            // MT in this layout is 24 bits (bytes 2, 5 and 4).
                            MTOV_ticks = (int)System.Math.Pow(2.0, 24);
                        }

                        if (SpcDataItemRaw == null)
                        {
                            fs.Close();
                            throw new FileFormatException("The ADC-Resolution " + sysParams.AdcResol + " of the card type " + modulText + " is not supported.");
                        }
                    }

                    // Catches modes other than 10, for which no branch above set the buffer.
                    if (SpcDataItemRaw == null)
                    {
                        fs.Close();
                        throw new FileFormatException("The measurement mode " + measMode + " of the card type " + modulText + " is not supported.");
                    }
                    break;
                //'Texttyp
                case 999:
                    //txt-file; skip first line
                    if (measMode == 1)
                    {
                        // Consumes bytes up to and including the first line feed, so photon lines
                        // start right after; mode 1 lines are parsed by TxtFileReadDataItem and
                        // need no record buffer.
                        byte[] firstLine = new byte[1];
                        int intReturn;
                        do
                        {
                            intReturn = fs.Read(firstLine, 0, 1);
                        }
                        while (((intReturn == 1) & (firstLine[0] != 0x0A)));
                    }
                    // The 24-bit value is divided by 1E6 to give µs, i.e. it is read as
                    // picoseconds per tick.
                    if ((measMode == 256) | (measMode == 257) | (measMode == 258))
                    {
                        //4 byte
                        SpcDataItemRaw = new byte[4];
                        fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
                        macroTimeBase_us = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0])) / 1E6;
                    }

                    // Only mode 256 sets the overflow size here; modes 257 and 258 keep
                    // MacrotimeOverflow from the text setup.
                    if (measMode == 256)
                    {
                        MTOV_ticks = (int)System.Math.Pow(2.0, 24);
                    }

                    break;
                default:
                    fs.Close();
                    throw new FileFormatException("The card type " + ModulText + " is not supported.");
            }
            return fs;
        }//end of OpenSpcFile

        /// <summary>
        /// Reads one record of SpcDataItemRaw.Length bytes and decodes flags and fields by card
        /// type and mode. A short read at the end of file returns false and leaves aDataItem
        /// untouched. Fields a branch does not assign keep whatever the caller passed in.
        /// </summary>
        private bool SpcFileReadDataItem(FileStream fs, ref SpcDataItem aDataItem, long MTOVs)
        {
            int byteReturn = fs.Read(SpcDataItemRaw, 0, SpcDataItemRaw.Length);
            if (byteReturn == SpcDataItemRaw.Length)
            {
                switch (modulType)
                {
                    case 230:
                        //DPC230, macrotime-resolution is 25ns (FIFO)
                        //DPC230_MSCAN = 138
                        //DPC230_FIFO = 74
                        if ((measMode == 42) | (measMode == 74) | (measMode == 138))
                        {

                            // Bit 7 of byte 3 is MTOV and bit 6 is INVALID. INVALID without MTOV
                            // marks an overflow-count record whose 30-bit count is stored negated
                            // in CNT, so callers can tell it from a photon and replace their count
                            // with it.
                            aDataItem.MTOV = ((SpcDataItemRaw[3] & (byte)0x80) > 0);
                            aDataItem.INVALID = ((SpcDataItemRaw[3] & (byte)0x40) > 0);
                            //use of Rout
                            if (!aDataItem.MTOV & aDataItem.INVALID)
                            {
                                aDataItem.CNT = -(((SpcDataItemRaw[3] & 0x3F) << 24) + ((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]));
                            }
                            else
                            {
                                aDataItem.GAP = ((SpcDataItemRaw[3] & 0x20) > 0);
                                aDataItem.ADC = 0;
                                // Router channel is the low 5 bits of byte 3, and there is no ADC
                                // value; the micro time is computed later from macro-time
                                // differences.
                                aDataItem.R = (SpcDataItemRaw[3] & 0x1F);
                                aDataItem.MT = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]));
                                aDataItem.CNT = 0;
                            }
                            // Cleared so DPC callers never count overflows from the flag; they
                            // rely only on negative CNT.
                            aDataItem.MTOV = false;
                        }
                        break;
                    //SPC-130, 140, 150, 830
                    case 130:
                    case 140:
                    case 150:
                    case 830:
                        //the macrotimeclock is 65535 in SPC-SYNC mode (Ticks = 4096)
                        aDataItem.MTOV = ((SpcDataItemRaw[3] & (byte)0x40) > 0);
                        aDataItem.INVALID = ((SpcDataItemRaw[3] & (byte)0x80) > 0);
                        if (aDataItem.MTOV & aDataItem.INVALID)
                        {
                            //number of MTOVs
                            aDataItem.CNT = (((SpcDataItemRaw[3] & 15) << 24) + ((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]));
                        }
                        else
                        {
                            aDataItem.GAP = ((SpcDataItemRaw[3] & 0x20) > 0);
                            // 12-bit ADC from the low nibble of byte 3 and byte 2, router channel
                            // from the high nibble of byte 1, and 12-bit MT from the low nibble of
                            // byte 1 and byte 0. E.g. bytes 0x34, 0x52, 0x10, 0x00 give MT 0x234 =
                            // 564, R 5 and ADC 16.
                            aDataItem.ADC = (((SpcDataItemRaw[3] & 15) << 8) + ((int)SpcDataItemRaw[2]));
                            aDataItem.R = ((SpcDataItemRaw[1] >> 4) & (byte)0x0F);
                            aDataItem.MT = ((((int)SpcDataItemRaw[1]) << 8 & 0xF00) + (int)SpcDataItemRaw[0]);
                            aDataItem.CNT = 0;
                        }

                        // An all-zero record is forced invalid, so it is skipped instead of
                        // becoming a photon at MT 0.
                        if (SpcDataItemRaw[0] == 0 & SpcDataItemRaw[1] == 0 & SpcDataItemRaw[2] == 0 & SpcDataItemRaw[3] == 0)
                        {
                            aDataItem.INVALID = true;
                        }
                        break;
                    case 630:
                        if (sysParams.AdcResol == 256)
                        {
                            // 4-byte layout: MTOV is bit 6 and INVALID bit 7 of byte 3; both set
                            // again carry a 28-bit overflow count.
                            aDataItem.MTOV = (((SpcDataItemRaw[3] >> 6) & 1) > 0);
                            aDataItem.INVALID = (((SpcDataItemRaw[3] >> 7) & 1) > 0);
                            if ((aDataItem.MTOV) & (aDataItem.INVALID))
                            {
                                //number of MTOVs
                                aDataItem.CNT = (((SpcDataItemRaw[3] & 15) << 24) + ((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]));
                            }
                            else
                            {
                                aDataItem.GAP = (((SpcDataItemRaw[3] >> 5) & 1) > 0);
                                aDataItem.ADC = ((int)SpcDataItemRaw[0]);
                                aDataItem.R = ((SpcDataItemRaw[3] >> 1) & 7);
                                // 17-bit MT: bit 0 of byte 3 above bytes 2 and 1; ADC is the whole
                                // byte 0 and R is bits 1-3 of byte 3.
                                aDataItem.MT = (((SpcDataItemRaw[3] & 1) << 16) + ((int)SpcDataItemRaw[2] << 8) + ((int)SpcDataItemRaw[1]));
                                aDataItem.CNT = 0;
                            }
                        }
                        else
                        {
                            // The 6-byte layout has no overflow-count records; each MTOV flag adds
                            // one overflow in SpcFileReadPhoton unless the previous record also
                            // had MTOV.
                            aDataItem.MTOV = (((SpcDataItemRaw[1] >> 5) & 1) > 0);
                            aDataItem.INVALID = (((SpcDataItemRaw[1] >> 4) & 1) > 0);
                            aDataItem.GAP = (SpcDataItemRaw[1] & 64) > 0;
                            aDataItem.ADC = (((SpcDataItemRaw[1] & 15) << 8) + (int)SpcDataItemRaw[0]);
                            aDataItem.R = ((int)SpcDataItemRaw[3]);
                            aDataItem.MT = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[5] << 8) + ((int)SpcDataItemRaw[4]));
                            aDataItem.CNT = 0;
                        }
                        break;
                    //'Texttyp
                    case 999:
                        if (measMode == 256)
                        {
                            // Byte 3 equal to 0xC0 is an invalid record without overflow.
                            // Otherwise bit 6 marks an overflow, and the record is then also
                            // invalid, so it only advances the count.
                            if (SpcDataItemRaw[3] == 0xC0)
                            {
                                aDataItem.INVALID = true;
                                aDataItem.MTOV = false;
                            }
                            else
                            {
                                aDataItem.MTOV = (SpcDataItemRaw[3] & 0x40) > 0;
                                aDataItem.INVALID = aDataItem.MTOV;
                            }
                            aDataItem.GAP = (SpcDataItemRaw[3] & 32) > 0;
                            aDataItem.ADC = 0;
                            aDataItem.R = (SpcDataItemRaw[3] & 0x1F);
                            aDataItem.MT = (((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]));
                            aDataItem.CNT = 0;
                            // Router channel 0 is also skipped as invalid.
                            if(aDataItem.R==0)
                            {
                                aDataItem.INVALID = true;
                            }
                        }
                        if (measMode == 257)
                        {
                            // The high nibble of byte 3 is the router channel, and channel 15
                            // doubles as the overflow marker, which makes the record invalid.
                            aDataItem.R = (SpcDataItemRaw[3] & 0xF0) >>4;
                            aDataItem.MTOV = (aDataItem.R == 15);
                            aDataItem.INVALID = aDataItem.MTOV;
                            aDataItem.GAP = false;
                            aDataItem.CNT = 0;
                            aDataItem.ADC = ((SpcDataItemRaw[3] & 15) << 8) + ((int)SpcDataItemRaw[2]);
                            aDataItem.MT = ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]);
                        }
                        if (measMode == 258)
                        {
                            aDataItem.R = (SpcDataItemRaw[3] & 0xF0) >> 4;
                            aDataItem.MTOV = (aDataItem.R == 15);
                            aDataItem.INVALID = aDataItem.MTOV;
                            aDataItem.GAP = false;
                            aDataItem.CNT = 0;
                            aDataItem.ADC = 0;
                            // 28-bit MT and no ADC value in this mode.
                            aDataItem.MT = ((SpcDataItemRaw[3] & 15) << 24) + ((int)SpcDataItemRaw[2] << 16) + ((int)SpcDataItemRaw[1] << 8) + ((int)SpcDataItemRaw[0]);
                        }
                        
                        break;
                }

                
            }
            return byteReturn == SpcDataItemRaw.Length;
        }//End of SpcFileReadData

        /// <summary>
        /// Reads records until a valid one or the end of file, updating the running overflow count:
        /// positive CNT adds that many, negative CNT replaces the count with its absolute value,
        /// and a plain MTOV flag adds one. Macro time = overflows * MTOV_ticks + MT, and micro time
        /// is the ADC value mirrored as AdcResol-1-ADC. E.g. 2 overflows, MTOV_ticks 4096 and MT
        /// 564 give 8756; AdcResol 4096 and ADC 16 give 4079.
        /// </summary>
        private bool SpcFileReadPhoton(FileStream fs, ref Photon aPhoton,ref long MTOVs, ref long GAPs)
        {
            SpcDataItem aDataItem;
            bool readBytes;
            do
            {
                // A fresh item per record, so fields a decoder leaves unset do not carry over from
                // the previous record.
                aDataItem = new SpcDataItem();
                readBytes = SpcFileReadDataItem(fs, ref aDataItem, MTOVs);

                if (!lastPhoInvalidAndMTOV)
                {
                    if (aDataItem.CNT > 0)
                    {
                        MTOVs = MTOVs + aDataItem.CNT;
                    }
                    if (aDataItem.CNT < 0)
                    {
                        MTOVs = -aDataItem.CNT;
                    }
                    if (aDataItem.CNT == 0 & aDataItem.MTOV)
                    {
                        MTOVs = MTOVs + 1;
                    }
                }
                if (modulType == 630)
                {
                    lastPhoInvalidAndMTOV = aDataItem.MTOV;
                }
                // Gaps are counted on every record read, including invalid ones.
                if (aDataItem.GAP)
                {
                    GAPs = GAPs + 1;
                }
            }
            while (aDataItem.INVALID & readBytes);

            // On end of file aPhoton is left unchanged.
            if (readBytes)
            {
                aPhoton.MacroTime_ticks = MTOVs * MTOV_ticks + aDataItem.MT;
                aPhoton.MicroTime_ticks = ((sysParams.AdcResol - 1) - aDataItem.ADC);
                aPhoton.RouterChannel = aDataItem.R;
            }
            return readBytes;
        }//end of SpcFileReadPhoton

        /// <summary>
        /// Mode 74: first takes the next valid record not on router channel 12, from the queue head
        /// or the file; it gives the photon's macro time and channel. Then it looks ahead to the
        /// next valid channel-12 record and queues every valid record read on the way, including
        /// that channel-12 record. The micro time is the mirrored distance to that record. Reaching
        /// the end of file before a channel-12 record returns false even though a photon was found.
        /// </summary>
        private bool DpcFileReadPhotonTcspcFifo(FileStream fs, ref Photon aPhoton, ref long MTOVs, ref long GAPs)
        {
            SpcDataItem aDataItem, nextAvailableDataItem;
            aDataItem = new SpcDataItem();
            nextAvailableDataItem = new SpcDataItem();
            bool readBytes;
            do
            {
                if (multiPhotonArr.Count == 0)
                {
                    readBytes = SpcFileReadDataItem(fs, ref aDataItem, MTOVs);
                }
                else
                {
                    // Replaying queued records keeps records read ahead by the previous call in
                    // their original order.
                    aDataItem = multiPhotonArr[0];
                    multiPhotonArr.RemoveAt(0);
                    readBytes = true;
                }

                if (aDataItem.CNT < 0)
                {
                    MTOVs = -aDataItem.CNT;
                }
                if (aDataItem.GAP)
                {
                    GAPs = GAPs + 1;
                }
            }
            while ((aDataItem.INVALID & readBytes) || (aDataItem.R == 12 & readBytes));

            // The macro time is taken from the first record before the look-ahead moves on.
            if (readBytes)
            {
                aPhoton.MacroTime_ticks = MTOVs * MTOV_ticks + aDataItem.MT;
                aPhoton.RouterChannel = aDataItem.R;
            }
            else
            {
                return false;
            }

            bool foundLast = false;
            while (true)
            {
                // After the first non-12 record has been queued, reading must continue from the
                // file, because the queue holds only records already consumed.
                if (multiPhotonArr.Count == 0 | foundLast)
                {
                    readBytes = SpcFileReadDataItem(fs, ref nextAvailableDataItem, MTOVs);
                }
                else
                {
                    // The queue's last entry is the channel-12 record that ended the previous
                    // search, so photons replayed from the queue reuse it; the queue is emptied
                    // when that record is all that is left.
                    nextAvailableDataItem = multiPhotonArr.Last();
                    if (multiPhotonArr.Count == 1)
                    {
                        multiPhotonArr.Clear();
                    }
                    readBytes = true;
                }

                if (nextAvailableDataItem.CNT < 0)
                {
                    MTOVs = -nextAvailableDataItem.CNT;
                }
                if (nextAvailableDataItem.GAP)
                {
                    GAPs = GAPs + 1;
                }
                // Overflow-count records only update MTOVs above and are otherwise skipped.
                if (!(nextAvailableDataItem.INVALID & readBytes))
                {
                    if (nextAvailableDataItem.R != 12 & readBytes)
                    {
                        foundLast = true;
                    }
                    if (foundLast & readBytes)
                    {
                        multiPhotonArr.Add(nextAvailableDataItem);
                    }
                    // Stops at the channel-12 record or at the end of file; a record on any other
                    // channel keeps the search going.
                    if (!(nextAvailableDataItem.R != 12 & readBytes))
                    {
                        break;
                    }
                }
            }

            if (readBytes)
            {
                long Ov_gesamt = MTOVs * MTOV_ticks + nextAvailableDataItem.MT;
                // Tick difference * ns per tick, minus the offset as a percentage of the TAC
                // range, divided by the bin width. E.g. 3 ticks at 0.001 µs = 3 ns, offset 0 and
                // bin width 0.01 ns give 300 bins.
                int Ticks_diff = (int)System.Math.Truncate(((Ov_gesamt - aPhoton.MacroTime_ticks) * macroTimeBase_us * 1e3 - (sysParams.TacOffset / 100.0 * sysParams.TacRange_ns)) / sysParams.MicrotimeBinWidth_ns);
                // Mirrored and clamped to 0..AdcResol-1, e.g. 300 bins with AdcResol 4096 give
                // 3795.
                aPhoton.MicroTime_ticks = System.Math.Max(0, System.Math.Min((sysParams.AdcResol - 1), sysParams.AdcResol - 1 - (Ticks_diff)));
            }
            return readBytes;
        }//end of SpcFileReadPhoton_DPC230_TCSPC_FIFO

        /// <summary>
        /// Finds the reference channel from the enable words SP_CH_F1/SP_CH_F2 and detector type
        /// bits. With SP_DET_TYP bit value 2, bits 0, 3, ..., 21 of SP_CH_F1 stand for channels 1-8
        /// and the highest set one wins; otherwise bits 24 and 27 give 1 or 2. SP_CH_F2 works the
        /// same with bit value 4, giving 9-16, or 11 and 12 from bits 24 and 27, and overrides the
        /// first result. Returns -1 if nothing is set.
        /// </summary>
        private int DpcMultiScaler_GetRefCh()
        {
            int ch1 = (int)sysParaList["SP_CH_F1"];
            int ch2 = (int)sysParaList["SP_CH_F2"];
            int det_typ = (int)sysParaList["SP_DET_TYP"];
            int mask;
            int msbit = -1;
            if ((det_typ & 2) == 2)
            {
                mask = 1;
                for (int i = 0; i < 8; i++)
                {
                    if ((ch1 & mask) == mask)
                    {
                        msbit = i + 1;
                    }
                    // Every third bit is tested, e.g. SP_CH_F1 = 0x41 (bits 0 and 6) gives channel
                    // 3.
                    mask = mask << 3;
                }
            }
            else
            {
                if ((ch1 >> 24 & 1) == 1)
                {
                    msbit = 1;
                }
                if ((ch1 >> 27 & 1) == 1)
                {
                    msbit = 2;
                }
            }
            if ((det_typ & 4) == 4)
            {
                mask = 1;
                for (int i = 0; i < 8; i++)
                {
                    if ((ch2 & mask) == mask)
                    {
                        msbit = 8 + i + 1;
                    }
                    mask = mask << 3;
                }
            }
            else
            {
                if ((ch2 >> 24 & 1) == 1)
                {
                    msbit = 11;
                }
                if ((ch2 >> 27 & 1) == 1)
                {
                    msbit = 12;
                }
            }
            return msbit;
        }//end of DpcMultiScaler_GetRefCh


        /// <summary>
        /// Mode 138: reads records, storing each valid reference-channel record as the sync and
        /// skipping it, until a valid record on another channel or the end of file. The micro time
        /// is the time since the sync, in bins, not mirrored. E.g. photon MT 1200 and sync MT 1000
        /// at 0.001 µs per tick give 200 ns; with offset 0 and bin width 0.1 ns that is 2000 bins.
        /// </summary>
        private bool DpcFileReadPhotonMultiScaler(FileStream fs, ref Photon aPhoton,ref long MTOVs, ref long GAPs)
        {
            // Recomputed on every call from sysParaList; the casts there need SP_CH_F1, SP_CH_F2
            // and SP_DET_TYP stored as int.
            int refCh = DpcMultiScaler_GetRefCh();

            SpcDataItem aDataItem = new SpcDataItem();
            bool readBytes;
            //Where aDataItem.R != code of the reference channel
            while (true)
            {
                readBytes = SpcFileReadDataItem(fs, ref aDataItem, MTOVs);

                if (aDataItem.CNT < 0)
                {
                    MTOVs = -aDataItem.CNT;
                }

                if (aDataItem.GAP)
                {
                    GAPs = GAPs + 1;
                }

                // At the end of file this condition holds too, so the loop breaks with readBytes
                // false.
                if (!(aDataItem.INVALID & readBytes))
                {
                    if (aDataItem.R == refCh & readBytes)
                    {
                        aDataItemSync = aDataItem;
                    }

                    if ( !(aDataItem.R == refCh & readBytes))
                        break;
                }
            }

            if (readBytes)
            {
                long Ov_gesamt1;

                aPhoton.MacroTime_ticks = MTOVs * MTOV_ticks + aDataItem.MT;
                aPhoton.RouterChannel = aDataItem.R;

                // The sync time uses the current overflow count together with the sync record's
                // MT.
                Ov_gesamt1 = MTOVs * MTOV_ticks + aDataItemSync.MT;

                int Ticks_diff = (int)System.Math.Truncate(((aPhoton.MacroTime_ticks - Ov_gesamt1) * macroTimeBase_us * 1e3 - (sysParams.TacOffset / 100.0 * sysParams.TacRange_ns)) / sysParams.MicrotimeBinWidth_ns);
                // Clamped to 0..AdcResol-1, so photons further from the sync than the range land
                // in the last bin.
                aPhoton.MicroTime_ticks = System.Math.Max(0,System.Math.Min( (sysParams.AdcResol-1),Ticks_diff));
            }
            return readBytes;
        }//end of SpcFileReadPhoton_DPC230_MultiScaler


        /// <summary>
        /// Reads one text line byte by byte up to a line feed and splits it at tabs or carriage
        /// returns into router channel, macro time and micro time. A line is returned only when its
        /// line feed was read, so a final line without one yields false. Missing fields stay null
        /// and Convert turns them into 0; a fourth separator in one line makes lineArr[iStr] throw.
        /// </summary>
        private bool TxtFileReadDataItem(FileStream fs, ref Photon aDataItem)
        {
            byte[] buffer = new byte[1];

            int intReturn;
            string lineStr = string.Empty;
            string[] lineArr = new string[3];
            int iStr = 0;

            while (true)
            {
                intReturn = fs.Read(buffer, 0, 1);
                if (intReturn != 1 || buffer[0] == 0x0A) break;
                //Tab, Cariage return
                if (buffer[0] == 9 | buffer[0] == 13)
                {
                    lineArr[iStr] = lineStr;
                    iStr = iStr + 1;
                    lineStr = string.Empty;
                }
                else
                {
                    lineStr += Convert.ToChar(buffer[0]);
                }
            }
            // With "\r\n" endings the third field was already stored at the carriage return, and
            // lineStr is empty here.
            if (lineStr != string.Empty) lineArr[iStr] = lineStr; //line feed only
            if (intReturn == 1)
            {
                aDataItem.RouterChannel = Convert.ToInt32(lineArr[0]);
                aDataItem.MacroTime_ticks = Convert.ToInt64(lineArr[1]);
                aDataItem.MicroTime_ticks = Convert.ToInt32(lineArr[2]);
                return true;
            }
            return false;
        }//end of 	SpcFileReadPhoton(TxtFileReadPhoton)

        /// <summary>
        /// Lines with router channel -1 are overflow markers: each adds one to the count and is
        /// skipped. The line's macro time is then offset by overflows * MTOV_ticks, e.g. 3
        /// overflows with MTOV_ticks 1000 and a line value of 250 give 3250.
        /// </summary>
        private bool TxtFileReadPhoton(FileStream fs, ref Photon aPhoton,ref long MTOVs)
        {
            bool readBytes;
            do
            {
                readBytes = TxtFileReadDataItem(fs, ref aPhoton);
                if (readBytes && aPhoton.RouterChannel == -1)
                {
                    MTOVs = MTOVs + 1;
                }
            }
            while (aPhoton.RouterChannel == -1 & readBytes);

            if (readBytes)
            {
                aPhoton.MacroTime_ticks = MTOVs * MTOV_ticks + aPhoton.MacroTime_ticks;
            }
            return readBytes;
        }//end of TxtFileReadPhoton - old Rout range.

        //read photon stream from spc-File
        private bool SpcFileReadPhotons(int iModule, Photon[] Photons, ref int iFile, ref long filePos, ref long mtovCounter, ref long GAPs, out long minX, out long maxX, out int count)
        {
            // Fills Photons from module iModule, resuming at data file iFile, byte offset filePos
            // and overflow count mtovCounter, and continues into the module's next data file when
            // one ends. The ref arguments are written back so the next call resumes where this one
            // stopped. minX/maxX span every decoded photon. Returns true when photons were stored
            // and no error is set; otherwise it returns the last read's result, and exceptions go
            // to ErrorText.
            FileStream fs = null;
            bool readBytes = false;
            bool fileFinished=false;

            int phoCount = 0;
            minX = 0;
            maxX = 0;
            count = 0;
            bool readsorted=true;

            Photon aPhoton = new Photon();
            // An empty buffer returns false at once without moving the resume point.
            if (Photons.Length == 0) return false;

            do
            {

                try
                {
                    // Each pass reopens the file; SpcFileOpen rereads the header record and leaves
                    // the stream after it.
                    fs = SpcFileOpen(listFilenameSpc[iModule][iFile]);
                    if (!fs.CanRead)
                    {
                        return false;
                    }

                    // For text data a position of 0 means the start, which becomes the offset
                    // after the header that SpcFileOpen consumed.
                    if (modulType == 999 & filePos == 0)
                    {
                        filePos = fs.Position; //text files have a file header wich should be skiped
                    }

                    // After moving to the next data file, fileFinished is still true here, so the
                    // seek is skipped and reading starts right after that file's header.
                    if (!fileFinished)
                    {
                        fs.Seek(filePos, SeekOrigin.Begin);
                    }

                    fileFinished = false;

                    do
                    {
                        readBytes = false;
                        //read photon
                        if (modulType == 230 & measMode == 74) //DPC230_TCSPC_FIFO:
                        {
                            readBytes = DpcFileReadPhotonTcspcFifo(fs, ref aPhoton, ref mtovCounter, ref GAPs);
                        }
                        else if (modulType == 230 & measMode == 138) //DPC230_Multi:
                        {
                            readBytes = DpcFileReadPhotonMultiScaler(fs, ref aPhoton, ref mtovCounter, ref GAPs);
                        }
                        else if (modulType == 999 & measMode == 1) //ASCII_Text:
                        {
                            readBytes = TxtFileReadPhoton(fs, ref aPhoton, ref mtovCounter);
                        }
                        else //SPCx30 etc:
                        {
                            readBytes = SpcFileReadPhoton(fs, ref aPhoton, ref mtovCounter, ref GAPs);
                        }

                       
                        // Replacing the channel with the module index lets merged photons of
                        // different modules be told apart.
                        if (this.ModuleCount > 1)
                        {
                            aPhoton.RouterChannel = iModule;
                        }

                        if(readBytes)
                        {

                            //get min and max value
                            if (phoCount == 0)
                            {
                                minX = aPhoton.MacroTime_ticks;
                                maxX = aPhoton.MacroTime_ticks;
                            }

                            if (maxX < aPhoton.MacroTime_ticks) maxX = aPhoton.MacroTime_ticks;
                            if (minX > aPhoton.MacroTime_ticks) minX = aPhoton.MacroTime_ticks;
                            
                            //handle memory overflow in TCSPC-FIFO mode
                            readsorted = true;
                            // A photon earlier than the last stored one is dropped to keep the
                            // buffer sorted, e.g. after 9000 a photon at 8000 is skipped and one
                            // at 9100 is kept.
                            if (phoCount > 0)
                            {
                                readsorted = Photons[phoCount - 1].MacroTime_ticks <= aPhoton.MacroTime_ticks;
                            }

                            if (readsorted)
                            {
                                Photons[phoCount++] = aPhoton;
                            }


                        }
                    } while (readBytes && phoCount < Photons.Length);

                    // Saved so the next call resumes after the last record consumed from this
                    // file.
                    filePos = fs.Position;
                }//end of try
                catch (Exception e)
                {
                    ErrorText = e.Message;
                }
                finally
                {
                    if (fs != null)
                    {
                        // Closing in finally covers both a normal end and a caught exception.
                        SpcFileClose(fs);
                    }
                }
                //continiue loop if end of file is reached and end of file was not the last file in list
                if (phoCount < Photons.Length & iFile < listFilenameSpc[iModule].Length - 1 & !this.HasError)
                    fileFinished = true;

                // fileFinished is set only when the buffer is not full, the module has another
                // data file and no error is set; the next pass then opens file iFile+1.
                if (fileFinished)
                {
                    iFile = iFile + 1;
                }
                
            }
            while (fileFinished & phoCount < Photons.Length & !this.HasError);
            count = phoCount;
            // A successful batch reports true even when the last read hit the end of file, so a
            // partial final batch is still used.
            if (!HasError && count>0)
            {
                readBytes = true;
            }
            return readBytes;
        }//end of SpcFileReadPhotons
        #endregion

        #region Index-File functions
        /// <summary>
        /// True only if every module's index file exists, carries the current version and records
        /// its setup file's last-write time; it stops at the first stale file and returns true when
        /// there are no modules.
        /// </summary>
        public bool AreIndexFilesCreated()
        {
            for(int i = 0; i < listFilenameIdx.Count;i++)
            {
                if(!CheckIndexUpdateState(listFilenameIdx[i], listFilenameSet[i]))
                {
                    return false;
                }
            }
            return true;
        }//end of AreIndexFilesCreated

        /// <summary>
        /// Reads the version int and, when it matches Const.SpcIndexFileVersion, the timestamp
        /// long; a timestamp other than the setup file's UTC file time sets the version to -1 so
        /// the result is false. A missing or empty file counts as not created.
        /// </summary>
        private bool CheckIndexUpdateState(string filenameIdx, string filenameSet)
        {
            int fileVers = 0;

            if (File.Exists(filenameIdx))
            {
                FileStream fs = new FileStream(filenameIdx, FileMode.Open);
                BinaryReader br = new BinaryReader(fs);

                if (fs.Length > 0)
                {
                    fileVers = br.ReadInt32();
                }
                if (fileVers == Const.SpcIndexFileVersion)
                {
                    long fileTimestamp = br.ReadInt64();
                    if (File.GetLastWriteTimeUtc(filenameSet).ToFileTimeUtc() != fileTimestamp)
                    {
                        fileVers = -1;
                    }
                }
                br.Close();
            }

            return fileVers == Const.SpcIndexFileVersion;
        }//end of CheckIndexUpdateState

        /// <summary>
        /// Writes one index file per module: a header of version, setup timestamp, photons per
        /// block, block count, last macro time and gap count, then per block its resume point and
        /// largest macro time. After that come the last block's photon count, the kept router
        /// channels and their micro-time histograms. Blocks are read 1024 photons at a time until a
        /// batch comes back short, e.g. 2500 photons give blocks of 1024, 1024 and 452.
        /// </summary>
        public void CreateIndexFiles()
        {
            if (HasError) return;
            int fileVers; //file version
            long timestampSPC; //timestamp of SPC file
            int idxPackageItemCount; //number of photons between index-points
            long gaps; //number of SYNC-Gaps

            int countTimeTraces;  //number of fullfiled time trace counts
            int countPhotons; //sum of all photons

            int actPhotons; //fullfiled photon buffer at each itteration

            long minX;

            SpcIndexItem actSpcIdxItem;

            for(int iModule=0; iModule < listFilenameIdx.Count;iModule++)
            { 
                fileVers = Const.SpcIndexFileVersion;
                timestampSPC = 0;
                idxPackageItemCount = 1024;
                gaps = 0;
                countTimeTraces = 0;
                countPhotons= 0;
                actPhotons=0;
                string filenameIdx = listFilenameIdx[iModule];

                // The setup file's write time; CheckIndexUpdateState compares it to decide whether
                // the index is stale.
                timestampSPC = File.GetLastWriteTimeUtc(listFilenameSet[iModule]).ToFileTimeUtc();

                actSpcIdxItem = new SpcIndexItem();
                Photon[] Photons= new Photon[idxPackageItemCount];

                FileStream fsIndex = new FileStream(filenameIdx, FileMode.Create);
                BinaryWriter bwIndex = new BinaryWriter(fsIndex);

                //write header
                bwIndex.Write(fileVers);
                bwIndex.Write(timestampSPC);
                bwIndex.Write(idxPackageItemCount);
                // Block count, last macro time and gaps are placeholders, overwritten at offset 16
                // once the data has been read.
                bwIndex.Write(Convert.ToInt32(0)); //ItemCount
                bwIndex.Write(Convert.ToInt64(0)); //MaxMacroTime
                bwIndex.Write(Convert.ToInt64(0)); //Gaps

                //initialice actSpcIdxItem
                actSpcIdxItem.fileNr = 0;
                actSpcIdxItem.filePos = 0;
                actSpcIdxItem.mtovCounter = 0;
                actSpcIdxItem.absTimeMTTicks = 0;

                List<IndexFileRouterChannel> listIdxFileSpcRout=new List<IndexFileRouterChannel>();
                // One histogram of AdcResol bins per possible router channel, indexed directly by
                // router channel and micro time.
                for (int iRouter = 0; iRouter < Const.RouterChannelMax; iRouter++) listIdxFileSpcRout.Add(new IndexFileRouterChannel(iRouter, this.sysParams.AdcResol));

                do
                {
                    //write data position to index file
                    bwIndex.Write(actSpcIdxItem.fileNr);
                    // The resume point is written before the read, so each block records where its
                    // photons start; SpcFileReadPhotons then advances the same fields to the next
                    // block's start.
                    bwIndex.Write(actSpcIdxItem.filePos);
                    bwIndex.Write(actSpcIdxItem.mtovCounter);
                    //open spc file and read photons
                    SpcFileReadPhotons(iModule, Photons, ref actSpcIdxItem.fileNr, ref actSpcIdxItem.filePos, ref actSpcIdxItem.mtovCounter, ref gaps, out minX, out actSpcIdxItem.absTimeMTTicks, out actPhotons);
                    
                    //calculate Histogramms
                    try
                    {
                        // A router channel or micro time outside the histogram ranges throws; the
                        // partly written index is then closed, deleted and the exception rethrown.
                        for (int i = 0; i < actPhotons; i++)
                        {
                            listIdxFileSpcRout[Photons[i].RouterChannel].MicroTimeHist[Photons[i].MicroTime_ticks] += 1;
                        }
                    }
                    catch
                    {
                        bwIndex.Close();
                        File.Delete(filenameIdx);
                        throw;
                    }
                    //write new timestamp to index file
                    bwIndex.Write(actSpcIdxItem.absTimeMTTicks);

                    // A final batch of 0 photons still counts as a block, e.g. exactly 2048
                    // photons give 3 blocks with a last block of 0.
                    countTimeTraces+=1;
                    countPhotons += actPhotons;
                }while(actPhotons==idxPackageItemCount);
                
                bwIndex.Write(actPhotons);

                int i_Router=0;
                while(i_Router< listIdxFileSpcRout.Count)
                {
                    // Drops channels without counts. With several modules, the channel equal to
                    // this module's index is kept even when empty, since every photon of the
                    // module carries that index as its channel.
                    if((listIdxFileSpcRout[i_Router].Sum==0) && (((listFilenameIdx.Count>1)&&(!(listIdxFileSpcRout[i_Router].RouterChannel==iModule))) || (listFilenameIdx.Count==1)))
                    {
                        listIdxFileSpcRout.RemoveAt(i_Router);
                        // Decrementing before the increment below keeps the index on the element
                        // that moved into the removed slot.
                        i_Router--;
                    }
                    i_Router++;
                }

                //write number of routers to index file
                bwIndex.Write(listIdxFileSpcRout.Count);
                //write routers to index file
                i_Router=0;
                while( i_Router<listIdxFileSpcRout.Count) 
                {
                    bwIndex.Write(listIdxFileSpcRout[i_Router].RouterChannel);
                    i_Router++;
                }

                //write number of hist items per router (microtimebins)
                if(listIdxFileSpcRout.Count>0)
                {
                    // Written once, since all channels share AdcResol bins; it is omitted when no
                    // channel is kept, matching ReadIndexFiles, which reads it only when the
                    // channel count is above 0.
                    bwIndex.Write(listIdxFileSpcRout[0].MicroTimeHist.Length);
                }

                //write histograms per router to index file
                i_Router = 0;
                while (i_Router < listIdxFileSpcRout.Count)
                {
                    for (int i_HistItem = 0; i_HistItem < listIdxFileSpcRout[i_Router].MicroTimeHist.Length; i_HistItem++)
                    {
                        bwIndex.Write(listIdxFileSpcRout[i_Router].MicroTimeHist[i_HistItem]);
                    }
                    i_Router++;
                }

                // Offset 16 lies after version (4 bytes), timestamp (8) and block size (4), where
                // the block count starts.
                bwIndex.Seek(16, SeekOrigin.Begin);
                bwIndex.Write(countTimeTraces);
                bwIndex.Write(actSpcIdxItem.absTimeMTTicks);
                bwIndex.Write(gaps);

                bwIndex.Close();

                // An error recorded while reading photons leaves an incomplete index, so the file
                // is removed.
                if(HasError)
                {
                    File.Delete(filenameIdx);
                }
            }
        }//end of CreateIndexFiles

        /// <summary>
        /// Loads every module's index and fills its chart with one point per block. X is the block
        /// start in ms (the previous block's largest macro time * µs per tick * 0.001, 0 for the
        /// first block). Y is the rate in photons per ms, e.g. 1024 photons over 1,000,000 ticks at
        /// 0.025 µs (25 ms) give 40.96. A missing file gives an inactive entry. Channel histograms
        /// of all modules are then merged into listRouterChannel and sorted.
        /// </summary>
        public void ReadIndexFiles()
        {
            indexFiles.Clear();
            bool isNewRouter;

            for (int iFileIdx = 0; iFileIdx < listFilenameIdx.Count;iFileIdx++)
            {
                IndexFile indexFile = new IndexFile();
                indexFile.active = false;
                string filenameIdx = listFilenameIdx[iFileIdx];
                if (File.Exists(filenameIdx))
                {
                    FileStream fsIndex = new FileStream(filenameIdx, FileMode.Open);
                    BinaryReader brIndex = new BinaryReader(fsIndex);
                    indexFile.fileVers = brIndex.ReadInt32();
                    indexFile.fileTimestamp = brIndex.ReadInt64();
                    indexFile.photPerBin = brIndex.ReadInt32();
                    indexFile.itemsCount = brIndex.ReadInt32();
                    indexFile.macroTimeMax = brIndex.ReadInt64();
                    indexFile.gapsCount = brIndex.ReadInt64();

                    // Arrays are sized by the block count from the header, which CreateIndexFiles
                    // patched in at offset 16.
                    indexFile.fileNr = new int[indexFile.itemsCount];
                    indexFile.filePos = new long[indexFile.itemsCount];
                    indexFile.mtovCounter = new long[indexFile.itemsCount];
                    indexFile.macroTimeTicks = new long[indexFile.itemsCount];

                    indexFile.listRouterChannel = new List<IndexFileRouterChannel>();

                    indexCharts[iFileIdx].IdxFileX = new double[indexFile.itemsCount];
                    indexCharts[iFileIdx].IdxFileY = new double[indexFile.itemsCount];

                    if (indexFile.itemsCount > 0)
                    {
                        long tbPrevItem = 0;
                        indexFile.macroTimeTicks[0] = 0;
                        int i;
                        for (i = 0; i < indexFile.itemsCount; i++)
                        {
                            indexFile.fileNr[i] = brIndex.ReadInt32();
                            indexFile.filePos[i] = brIndex.ReadInt64();
                            indexFile.mtovCounter[i] = brIndex.ReadInt64();
                            indexFile.macroTimeTicks[i] = brIndex.ReadInt64();
                            //chart data kommt hier rein
                            if (i > 0)
                            {
                                tbPrevItem = indexFile.macroTimeTicks[i - 1];
                            }
                            indexCharts[iFileIdx].IdxFileX[i] = tbPrevItem * MacroTimeBase_us * 0.001;
                            // A block of zero duration gets rate 0 instead of an infinite value.
                            if (indexFile.macroTimeTicks[i] - tbPrevItem == 0)
                            {
                                indexCharts[iFileIdx].IdxFileY[i] = 0;
                            }
                            else
                            {
                                indexCharts[iFileIdx].IdxFileY[i] = indexFile.photPerBin / ((indexFile.macroTimeTicks[i] - tbPrevItem) * (this.macroTimeBase_us * 0.001));
                            }
                        }
                        // photLastBin follows the block table as CreateIndexFiles wrote it; the
                        // last point's rate is then recomputed with it, because the last block may
                        // hold fewer photons.
                        indexFile.photLastBin = brIndex.ReadInt32();
                        i = indexFile.itemsCount - 1;
                        if (indexFile.macroTimeTicks[i] - tbPrevItem == 0)
                        {
                            indexCharts[iFileIdx].IdxFileY[i] = 0;
                        }
                        else
                        {
                            indexCharts[iFileIdx].IdxFileY[i] = indexFile.photLastBin / ((indexFile.macroTimeTicks[i] - tbPrevItem) * (macroTimeBase_us * 0.001));
                        }
                        // Only files with at least one block become active, so UpdateIdxParam
                        // ignores empty indexes.
                        indexFile.active = true;
                    }

                    int countRouter = brIndex.ReadInt32();
                    int[] routerCh = new int[countRouter];
                    for (int iRouter = 0; iRouter < countRouter; iRouter++)
                    {
                        routerCh[iRouter] = brIndex.ReadInt32();
                    }

                    // The histogram length is present only when at least one channel was written.
                    if (countRouter > 0)
                    {
                        int countHist = brIndex.ReadInt32();

                        for (int iRouter = 0; iRouter < countRouter; iRouter++)
                        {
                            indexFile.listRouterChannel.Add(new IndexFileRouterChannel(routerCh[iRouter], countHist));
                        }
                        for (int iRouter = 0; iRouter < countRouter; iRouter++)
                        {
                            for (int iHist = 0; iHist < countHist; iHist++)
                            {
                                indexFile.listRouterChannel[iRouter].MicroTimeHist[iHist] = brIndex.ReadInt32();
                            }
                        }

                    }

                 

                    brIndex.Close();

                }
                // Added even when inactive, so indexFiles positions match indexCharts and
                // listPhotons.
                indexFiles.Add(indexFile);

                //list of all routers (as the set setting)
                for(int iRouter=0; iRouter < indexFile.listRouterChannel.Count; iRouter++)
                {
                    // A channel already listed gets its histogram overwritten bin by bin with this
                    // module's counts rather than summed; a new channel is appended with a copy of
                    // the counts.
                    isNewRouter = true;
                    for(int i_temp=0; i_temp<listRouterChannel.Count; i_temp++)
                    {
                        if(listRouterChannel[i_temp].RouterChannel==indexFile.listRouterChannel[iRouter].RouterChannel)
                        {
                            isNewRouter=false;
                            for(int i_Hist=0; i_Hist < indexFile.listRouterChannel[iRouter].MicroTimeHist.Length; i_Hist++)
                            {
                                listRouterChannel[i_temp].MicroTimeHist[i_Hist]= indexFile.listRouterChannel[iRouter].MicroTimeHist[i_Hist];
                            }
                        }
                    }
                    if(isNewRouter)
                    {
                        listRouterChannel.Add(new IndexFileRouterChannel(indexFile.listRouterChannel[iRouter].RouterChannel ,indexFile.listRouterChannel[iRouter].MicroTimeHist.Length));
                        int newIdx=listRouterChannel.Count-1;
                        for (int iHist = 0; iHist < indexFile.listRouterChannel[iRouter].MicroTimeHist.Length; iHist++)
                        {
                            listRouterChannel[newIdx].MicroTimeHist[iHist] = indexFile.listRouterChannel[iRouter].MicroTimeHist[iHist];
                        }
                    }
                }
            }
            // Ascending by router channel number.
            listRouterChannel.Sort(CompareIndexFileRouterInfo);
        }

        private static int CompareIndexFileRouterInfo(IndexFileRouterChannel r1, IndexFileRouterChannel r2)
        {
            if (r1.RouterChannel > r2.RouterChannel)
            {
                return 1;
            }
            else if (r1.RouterChannel < r2.RouterChannel)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Turns an inclusive block range into the resume point of idxBegin and the photon count it
        /// covers: (idxEnd-idxBegin+1) * photPerBin, with a shorter last block corrected. E.g.
        /// photPerBin 1024, blocks 3 to 5 of 6 and photLastBin 452 give 3*1024 - 1024 + 452 = 2500.
        /// An inactive index or an out-of-range or reversed range returns false with zeros.
        /// </summary>
        private bool UpdateIdxParam(int idxBegin, int idxEnd, IndexFile indexFile, out SpcIndexItem spcIndexItem, out int photonCount)
        {
            spcIndexItem = new SpcIndexItem();
            spcIndexItem.fileNr = 0;
            spcIndexItem.filePos = 0;
            spcIndexItem.mtovCounter = 0;
            spcIndexItem.absTimeMTTicks = 0;
            photonCount = 0;
            //Fall, dass begin und end im gleichen Block sind, funktioniert!
            if (indexFile.active & idxBegin >= 0 & idxBegin < indexFile.itemsCount & idxEnd >= 0 & idxEnd < indexFile.itemsCount & idxBegin <= idxEnd)
            {
                spcIndexItem.fileNr = indexFile.fileNr[idxBegin];
                spcIndexItem.filePos = indexFile.filePos[idxBegin];
                spcIndexItem.mtovCounter = indexFile.mtovCounter[idxBegin];
                spcIndexItem.absTimeMTTicks = indexFile.macroTimeTicks[idxBegin];
                photonCount = (idxEnd - idxBegin + 1) * indexFile.photPerBin;
                if (idxEnd == indexFile.itemsCount - 1) photonCount += (-indexFile.photPerBin + indexFile.photLastBin);

                return true;
            }
            //false, wenn nichts passiert.
            return false;
        }
        

        /// <summary>
        /// For each module, picks the blocks covering the window from its chart X values and reads
        /// exactly those photons into the module's PhotonStream. The photons of all modules are
        /// then merged, sorted by macro time and passed to photonHandling. Nothing is passed when
        /// no module had a valid range.
        /// </summary>
        public void UpdatePhotonArr(PhotonHandling photonHandling, double startTime_ms, double stopTime_ms)
        {
            SpcIndexItem spcIndexItem;
            long gaps;
            int idxBegin,idxEnd;
            bool updated = false;
            for (int iFileIdx = 0; iFileIdx < indexFiles.Count; iFileIdx++)
            {
                gaps = 0;
                idxBegin = 0;
                idxEnd = 0;

                for (int i = 0; i < indexFiles[iFileIdx].itemsCount; i++)
                {
                    // idxBegin ends as the last block starting before startTime_ms and idxEnd as
                    // the last block starting at or before stopTime_ms, e.g. X = 0, 25, 50, 75
                    // with 30..60 ms gives blocks 1 to 2.
                    if (indexCharts[iFileIdx].IdxFileX[i] < startTime_ms) idxBegin = i;
                    if (indexCharts[iFileIdx].IdxFileX[i] > stopTime_ms) break;
                    idxEnd = i;
                }
                
                PhotonStream photonStream = listPhotons[iFileIdx];
                // The block photon count sizes the buffer. Count is then reset and refilled with
                // the number actually stored, which is lower when unsorted photons are dropped; a
                // module with an invalid range gets Count 0 and contributes nothing.
                if (UpdateIdxParam(idxBegin, idxEnd, indexFiles[iFileIdx], out spcIndexItem, out photonStream.Count))
                {
                    updated = true;
                    photonStream.Photons = new Photon[photonStream.Count];

                    photonStream.Count = 0;
                    photonStream.MinValue = 0;
                    photonStream.MaxValue = 0;

                    SpcFileReadPhotons(iFileIdx, photonStream.Photons, ref spcIndexItem.fileNr, ref spcIndexItem.filePos, ref spcIndexItem.mtovCounter, ref gaps, out photonStream.MinValue, out photonStream.MaxValue, out photonStream.Count);
                }
                listPhotons[iFileIdx] = photonStream;
            }
             int i_temp;
             int photonCount;

             if(updated)
             {
                photonCount = 0;
                for(i_temp=0; i_temp<indexFiles.Count; i_temp++)
                {
                    photonCount += listPhotons[i_temp].Count;
                }
                List<Photon> unsortedPhotonArr = new List<Photon>(photonCount);
                for(i_temp=0; i_temp<indexFiles.Count; i_temp++)
                {
                    if (listPhotons[i_temp].Count > 0)
                        unsortedPhotonArr.AddRange(listPhotons[i_temp].Photons.Take(listPhotons[i_temp].Count));
                }
                // List.Sort is not stable, so photons with equal macro time may come out in any
                // order.
                unsortedPhotonArr.Sort(ComparePhoton);
                photonHandling.SetPhotonArr(unsortedPhotonArr.ToArray(), startTime_ms,stopTime_ms);
            }
        }//end of UpdatePhotonArr

        private static int ComparePhoton(Photon p1, Photon p2)
        {
            if(p1.MacroTime_ticks > p2.MacroTime_ticks)
            {
                return 1;
            }
            else if(p1.MacroTime_ticks < p2.MacroTime_ticks)
            {
                return -1;
            }
            return 0;
        }
        #endregion 

        #region processing Photons
        /// <summary>
        /// Returns one value per time trace for bin absoluteBinIndex. When the bin's start lies
        /// outside the cached span, or exactly on one of its edges, a 100 ms window is first
        /// reloaded and binned through photonHandling. startTime_ms and stopTime_ms change only on
        /// such a reload. Bins outside the processed traces give zeros.
        /// </summary>
        public double[] GetTimetraceBin(PhotonHandling photonHandling, int absoluteBinIndex, int loadDirection, ref double startTime_ms, ref double stopTime_ms,Configuration.TimeTraces timeTraces, Configuration.ConfigNoiseCorrection noiseCorr)
        {
            const double photReadTime_ms = 100;
            double[] timeTracesYtemp;
            int binBegin; int binEnd;

            if ((absoluteBinIndex * photonHandling.TimeBin_ms <= photonHandling.CacheStart_ms) | (absoluteBinIndex * photonHandling.TimeBin_ms >= photonHandling.CacheStop_ms))
                //read new Photons
            {
                // With a 1 ms bin at index 500: direction -1 gives 401..501 ms, direction 1 gives
                // 499..599, and any other value gives 450..550.
                switch (loadDirection)
                {
                    case -1://look backwards
                        startTime_ms = (absoluteBinIndex + 1) * photonHandling.TimeBin_ms - photReadTime_ms;
                        break;
                    case 1://look forwards
                        startTime_ms = absoluteBinIndex * photonHandling.TimeBin_ms - 1 ;
                        break;
                    case 0://middle
                    default:
                        startTime_ms = absoluteBinIndex * photonHandling.TimeBin_ms - photReadTime_ms / 2;
                        break;
                }
                stopTime_ms = startTime_ms + photReadTime_ms;
                int timeTraceBin_us = photonHandling.TimeBin_us; 
                // The window is shifted into the indexed time range before photons are loaded, so
                // its length is kept.
                CheckRange(ref startTime_ms, ref stopTime_ms);
                UpdatePhotonArr(photonHandling, startTime_ms, stopTime_ms);
                photonHandling.PrepaireBinStream(timeTraceBin_us,timeTraces,noiseCorr);
                photonHandling.ProcessBinStream();
            }
            //return requested time trace
            binBegin = absoluteBinIndex - photonHandling.TimeTraceXMinSel_Bin;
            // binBegin converts the absolute bin to a position in the processed traces by
            // subtracting their first bin.
            timeTracesYtemp = new double[photonHandling.TimeTracesCount];
            if (binBegin >= 0 & binBegin < photonHandling.TimeTraceX.Length)
            {
                for (int i = 0; i < photonHandling.TimeTracesCount; i++)
                {
                    timeTracesYtemp[i] = photonHandling.TimeTracesY[i][binBegin];
                }
            }
            else
            {
                for (int i = 0; i < photonHandling.TimeTracesCount; i++)
                {
                    timeTracesYtemp[i] = 0.0;
                }
            }
            return timeTracesYtemp;
        }//end of GetTimetraceBin

        /// <summary>
        /// Shifts the window inside the index time range while keeping its length: a zero-length
        /// window becomes 1 ms, one past the end is moved to end at the maximum, and one before the
        /// start is moved to begin at the minimum. E.g. with a range of 0..1000 ms, 950..1050
        /// becomes 900..1000, and a 2000 ms window ends as 0..2000.
        /// </summary>
        public void CheckRange(ref double startTime_ms, ref double stopTime_ms)
        {
            //check minimum timebin width
            double diff = stopTime_ms - startTime_ms;
            if (diff == 0)
            {
                stopTime_ms++;
                diff++;
            }
            if (stopTime_ms > this.IdxFileMaxX_ms)
            {
                stopTime_ms = this.IdxFileMaxX_ms;
                startTime_ms = stopTime_ms - diff;
            }
            if (startTime_ms < this.IdxFileMinX_ms)
            {
                startTime_ms = this.IdxFileMinX_ms;
                stopTime_ms = startTime_ms + diff;
            }
        }//end of CheckRange

        /// <summary>
        /// Merges all module charts into overall X and Y minimum and maximum; with no charts the
        /// fields keep their default 0 but the flag is still set.
        /// </summary>
        private void UpdateMergedIndexChart()
        {
            for(int i=0; i < indexCharts.Count; i++)
            {
                if(i==0)
                {
                    idxFileMinX = indexCharts[0].IdxFileMinX;
                    idxFileMaxX = indexCharts[0].IdxFileMaxX;
                    idxFileMinY = indexCharts[0].IdxFileMinY;
                    idxFileMaxY = indexCharts[0].IdxFileMaxY;
                }
                else
                {
                    idxFileMinX = System.Math.Min(idxFileMinX, indexCharts[i].IdxFileMinX);
                    idxFileMaxX = System.Math.Max(idxFileMaxX, indexCharts[i].IdxFileMaxX);
                    idxFileMinY = System.Math.Min(idxFileMinY, indexCharts[i].IdxFileMinY);
                    idxFileMaxY = System.Math.Max(idxFileMaxY, indexCharts[i].IdxFileMaxY);
                }
            }

            mergedIndexChartUpdated = true;
        }//end of UpdateMergedIndexChart
        #endregion //processing Photons

        #region FileClose
        private void SpcFileClose(FileStream fs)
        {
            fs.Close();
        }
        #endregion //FileClose

        #region structures
        /// <summary>
        /// Typed view of the setup parameters the decoders need, unboxed from sysParaList. Each
        /// cast needs the exact stored type, so a missing key throws NullReferenceException and a
        /// differently typed value throws InvalidCastException.
        /// </summary>
        public struct SysParams
        {
            public readonly int AdcResol;
            public readonly double TacRange_ns;
            public readonly int TacGain;
            public readonly double TacOffset;
            public readonly double MicrotimeBinWidth_ns;
            public readonly uint TotalPhotonsCount;

            public SysParams(System.Collections.Hashtable sysParaList)
            {
                this.AdcResol = (int)sysParaList["SP_ADC_RE"];
                // The stored range is in seconds; multiplying by 1e9 gives ns.
                this.TacRange_ns = ((double)sysParaList["SP_TAC_R"]) * 1e9;
                this.TacGain = (int)sysParaList["SP_TAC_G"];
                this.TacOffset = (double)sysParaList["SP_TAC_OF"];
                TotalPhotonsCount = (uint)sysParaList["SP_PHOT_F"];
                // The stored bin width is in seconds; multiplying by 1e9 gives ns, the unit the
                // DPC readers divide by.
                MicrotimeBinWidth_ns = ((double)sysParaList["SP_TAC_TC"])*1e9; 
            }


        }//end of structur SysParams

        /// <summary>
        /// Packed byte layout of the binary setup header; with Pack = 1 there is no padding, and
        /// the field sizes add up to exactly 42 bytes, so field order and types must match the
        /// file. Only the revision and the info and setup offsets and lengths are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 42)]
        internal struct SetFileHeaderNative
        {
            internal Int16 revision;
            internal Int32 info_offset;
            internal Int16 info_length;
            internal Int32 setup_offs;
            internal Int16 setup_length;
            internal Int32 data_block_offset;
            internal Int16 no_of_data_blocks;
            internal Int32 data_block_length;
            internal Int32 meas_desc_block_offset;
            internal Int16 no_of_meas_desc_blocks;
            internal Int16 meas_desc_block_length;
            internal UInt16 header_valid;
            internal UInt32 reserved1;
            internal UInt16 reserved2;
            internal UInt16 chksum;
        }//end of structur SetFileHeaderNative
        #endregion //structures

        /// <summary>
        /// Resume point for SpcFileReadPhotons: data file number, byte position and overflow count
        /// at a block start. absTimeMTTicks receives a block's largest macro time while indexing
        /// and the block's stored macro time when read back by UpdateIdxParam.
        /// </summary>
        private struct SpcIndexItem
        {
            public int fileNr;
            public long filePos;
            public long mtovCounter;
            public long absTimeMTTicks;
        }

        #region privat member variables for SpcFileReadPhotons

        /// <summary>
        /// Per-module state for GetNextPhoton, created by ResetPhotonStream; every array is indexed
        /// by module in indexFiles order, so ReadIndexFiles must run first.
        /// </summary>
        PhotonStream[] _photonStream;
        SpcIndexItem[] _spcIndexItem;
        /// <summary>
        /// Gap counts per module, collected while streaming.
        /// </summary>
        long[] _GAPs;
        /// <summary>
        /// Next unread position in each module's buffer; reaching Count triggers a refill.
        /// </summary>
        private int[] _idxBuffer;
        /// <summary>
        /// True while a module's last refill returned no photons; such a module is left out of the
        /// merge.
        /// </summary>
        private bool[] _readAll;

        /// <summary>
        /// Number of photons fetched per refill.
        /// </summary>
        private int _bufSize = 1024;

        /// <summary>
        /// Prepares GetNextPhoton to stream every module from the beginning. The resume points
        /// start zeroed (file 0, position 0, no overflows) and each buffer is empty, so the first
        /// call refills all modules.
        /// </summary>
        public void ResetPhotonStream()
        {

            _photonStream = new PhotonStream[indexFiles.Count];
            _spcIndexItem = new SpcIndexItem[indexFiles.Count];
            _GAPs = new long[indexFiles.Count];
            _idxBuffer = new int[indexFiles.Count];
            _readAll = new bool[indexFiles.Count];
            for (int i=0; i<indexFiles.Count; i++)
            {
                _photonStream[i].Photons=new Photon[_bufSize];
                _photonStream[i].Count = 0;
                _photonStream[i].MinValue = 0;
                _photonStream[i].MaxValue = 0;
                _idxBuffer[i] = 0;
                _readAll[i] = false;
            }
        }

        /// <summary>
        /// Merges all modules into one stream in macro-time order. Exhausted buffers are refilled
        /// with up to 1024 photons, then the earliest head among modules that still have data is
        /// returned and that module advances. Ties go to the lower module index. Returns false once
        /// no module has data, leaving photon unchanged.
        /// </summary>
        public bool GetNextPhoton(ref Photon photon)
        {
            //first: check, if something is left in buffer, if not read new one
            for (int i=0; i<indexFiles.Count; i++)
            {
                if (_idxBuffer[i] >= _photonStream[i].Count)
                {
                    _readAll[i] = !SpcFileReadPhotons(i, _photonStream[i].Photons, ref _spcIndexItem[i].fileNr, ref _spcIndexItem[i].filePos, ref _spcIndexItem[i].mtovCounter, ref _GAPs[i], out _photonStream[i].MinValue, out _photonStream[i].MaxValue, out _photonStream[i].Count);
                    _idxBuffer[i] = 0;
                }
            }
            //find next photon
            int nextRouter = -1;
            for (int i=0; i<indexFiles.Count; i++)
            {
                // The first eligible module seeds photon, and later modules replace it only when
                // strictly earlier.
                if (!_readAll[i] && (nextRouter == -1 || _photonStream[i].Photons[_idxBuffer[i]].MacroTime_ticks < photon.MacroTime_ticks))
                {
                    nextRouter = i;
                    photon = _photonStream[i].Photons[_idxBuffer[i]];
                }
            }
            if (nextRouter == -1) return false;
            // Only the chosen module advances; the others keep their heads for the next call.
            _idxBuffer[nextRouter]++;
            
            return true;
        }
        #endregion //privat member variables for SpcFileReadPhotons
    }//end of ClassSpcFile

}//end of namespace
