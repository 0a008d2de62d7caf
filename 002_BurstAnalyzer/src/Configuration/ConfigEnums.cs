namespace Burst_Analyzer.Configuration
{
    /// <summary>
    /// stellt Auswahlkriterien daten zu Verknüpfung von Programmoberflaecheneinstellungen 
    /// 
    /// </summary>
    public enum BoolAusw
    {
        And,
        Or,
        Sum
    }
    public enum EnumPropSet { Intensity,AuxFunc,LifeTime,ACF,CCF}


} // namespace
