/*
 * Holds build identification strings and a field record for one SPC data item.
 */
using System;

namespace Burst_Analyzer
{
    public static class SVNData
    {
        public const String AppVersion = "134";
        public const String CreationDate = "2015/04/24 11:58:18";
    } // static


    internal struct SpcDataItem
    {
        public int ADC;
        public int R;
        public int MT;
        /// <summary>
        /// The three flags are separate bools, so more than one can be set.
        /// </summary>
        public bool GAP;
        public bool MTOV;
        public bool INVALID;
        public int CNT;
    }



}
