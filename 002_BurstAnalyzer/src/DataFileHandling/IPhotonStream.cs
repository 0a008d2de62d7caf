namespace Burst_Analyzer.DataFileHandling
{
    internal interface IPhotonArr
    {
        void Init(int moduleCount);
        Photon? NextPhoton();
        void ResetIndex();
    }

    /// <summary>
    /// Für das Einlesen der Photons aus einem PhotonInputStream 
    /// </summary>
    public struct Photon
    {
        public long MacroTime_ticks;
        public int MicroTime_ticks;
        public int RouterChannel;
    }
    /// <summary>
    /// Für die Kommunikation mit einem PhotonInputStream 
    /// </summary>
    public struct PhotonStream
    {
        public Photon[] Photons;
        public int Count;
        public long MinValue;
        public long MaxValue;
    }
}
