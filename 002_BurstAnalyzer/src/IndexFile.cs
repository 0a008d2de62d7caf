using System;
using System.Collections.Generic;
using System.Windows;


namespace Burst_Analyzer
{
    /// <summary>
    /// IndexFile für eine Datei
    /// verfügbar in Version 1.1.x
    /// </summary>
    public struct IndexFile
    {
        public bool active;
        public int fileVers;                // Index-File-Version
        public long fileTimestamp;           // Dateidatum und -uhrzeit im Zeitstempel-Dateiformat
        public int photPerBin;              // Anzahl der phot pro Zeitbin
        public int photLastBin;             // anzahl der phot im letzten Zeitbin
        public int itemsCount;              // anzahl der Indexfile-Items (der Arrays) entspricht der Anzahl der Bins aus vorheriger Zeile, wenn die Arraygröße entspricht den zwischengestellten GAPs
        public long macroTimeMax;           // maximaler Wert des MacroTime in diesem Bin
        public long gapsCount;             // Anzahl der GAPs im Block / %100 == 0 normaler burst größer als Teilermacroruntime
        public int[] fileNr;               /// Nummer der Datei in der Dateiliste, in der gerade die Position ist
        public long[] filePos;              /// Byteposition im Rohdaten-SPC-File: 1. Word-Marker von Binaufruf; darf dieser burst kein startword von einem MacroBlock sein, kann bei positions - 2: ein word vor dem MacroTime  nachgesehen werden
        public long[] mtovCounter;          /// Anzahl der MacroTime-Überläufe im Rohdatenblock bis zum Beginn des binaufrufs; aufsummiert von Start des Files
        public long[] macroTimeTicks;       /// MacroTime am Beginn des Bins, absoluter Makrotiming Wert, um den nachgesehen werden kann, in welchem Block eventuell auch Überläuft existieren und dies daher gegen Grenze prüfen
        public List<Burst_Analyzer.DataFileHandling.IndexFileRouterChannel> listRouterChannel; // enthält ein Listeneitrag für jeden Routerkanal     
    }

}
