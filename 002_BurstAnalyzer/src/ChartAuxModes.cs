/*
 * Lists the auxiliary chart modes; ACF is fixed at zero and the others follow in order.
 */
namespace Burst_Analyzer
{
    public enum ChartAuxModes
    {
        ACF = 0,
        CCF,
        AuxiliaryFunction
    }
}
