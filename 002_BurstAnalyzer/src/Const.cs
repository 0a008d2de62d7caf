/*
 * Holds program-wide constants: the application name and version, router channel and module
 * limits, the time-trace count limit, the mouse catch half-width, the versions of the SPC index
 * file and project file formats, a license manager header, and data set type codes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer
{
    /// <summary>
    /// Enthält die Konstanten des Programms
    /// </summary>
    public static class Const
    {
        public const string AppName = "Burst Analyzer";
        public const string AppVersion = "2.0.134";
        public const int RouterChannelMax = 16;
        public const int RouterModulMax = 8;

        public const int TimeTraceCountMax = 4;

        public const int MouseCatchHalfWidth = 8;

        public const int SpcIndexFileVersion = 2;
        public const int ProjectFileVersion = 2;
        public const String LicenseManagerHeader = "Belnetor & Ixvalio License Manager";


        /// <summary>
        /// Data set type codes start at 1, so a zero value matches none of them.
        /// </summary>
        public const int DataSetType_FileSet = 1;
        public const int DataSetType_BurstSet = 2;
        public const int DataSetType_StepSet = 3;

    }
}
