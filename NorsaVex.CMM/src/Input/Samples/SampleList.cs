/*
 * Enums for sample settings: CPB bandwidth codes, detector types with DET_NONE at -1, and
 * dimension codes numbered from 0 in order.
 */
namespace NorsaVex.CMM.Input.Samples
{
  public enum CpbBandwidths : int
  {  // 0x03 = CBP_23
    CPB_70 = 1, CPB_23 = 3, CPB_6 = 12
  };
  public enum Detectors : int
  {
    DET_NONE = -1, DET_RMS = 0, DET_PEAK = 1, DET_PEAKPEAK = 2, DET_BCU = 3, DET_DC = 4, DET_SMAX = 5, DET_MAXXY_rms = 6, DET_MAXXY_pk = 7, DET_MAXXY_pp = 8
  };
  public enum Dimensions
  { 
    DIM_ACCELERATION = 0, DIM_VELOCITY, DIM_DISPLACEMENT, DIM_NO_INTEGRATION, DIM_1_INTEGRATION, DIM_2_INTEGRATION, DIM_UNKNOWN 
  };
}
