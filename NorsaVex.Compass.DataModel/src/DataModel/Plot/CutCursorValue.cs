/*
 * Holds a cut position with a low/high band around it, which the CutValue setter keeps inside 0 to
 * resolution.
 */
using System;


namespace NorsaVex.Compass.DataModel.Plot
{
  [Serializable]
  public class CutCursorValue
  {
    private double cutValue;

    public CutCursorValue()
    {
    }

    public CutCursorValue(double cut, double resolution)
    {
      this.resolution = resolution;
      this.CutValue = cut;
      this.CutLow = Math.Max(0.0, cut - 10.0);
      this.CutHigh = Math.Min(resolution, cut + 10.0);
    }

    public double CutValue
    {
      get { return this.cutValue; }
      set
      {
        // Keeps the band's half-width and shifts the centre to fit: with band 40..60 and
        // resolution 100, setting 95 gives 90 and band 80..100. In the two-argument constructor
        // the band is still 0..0 at this point.
        double diff = (this.CutHigh - this.CutLow) / 2.0;
        this.cutValue = value;
        if (this.cutValue + diff > this.resolution)
        {
          this.cutValue = this.resolution - diff;
        }
        if (this.cutValue - diff < 0)
        {
          this.cutValue = 0 + diff;
        }
        this.CutHigh = this.cutValue + diff;
        this.CutLow = this.cutValue - diff;
      }
    }

    public double CutHigh;
    public double CutLow;
    double resolution;
  }
}
