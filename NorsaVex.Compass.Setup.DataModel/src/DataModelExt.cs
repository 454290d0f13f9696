/*
 * Holds a piecewise curve of X/Y value pairs as a setup parameter, and a layout element that
 * writes itself to XML only when it has content. The pair list is kept in ascending X order and
 * never ends up with fewer than two points after the setter or SetPoints. A second fixed-size
 * buffer collects values that arrive one at a time through OPC messages, with a separate count
 * message. That buffer is compared against the current points to raise or clear a compare error,
 * and it is copied into the points only when TransferOPCValue accepts it. Points also move through
 * copying, XML reading and saving, and the Verify check for certain primary-measurement display
 * modes.
 */
using System;
using System.Linq;
using System.Collections;

using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
  #region Compass classes

  #region value pair parameter
  // ........................
  // value pair parameter class
  // ........................
  [CLXmlNodeName("ValuePairParameter")]
  public class CLValuePairParameter : CLPhysicalParameter, IValues, IVerifiable
  {
    #region class CLValuePair
    // ..................................................
    // coordinate pair class
    // ..................................................
    public class CLValuePair
    {
      public double X;
      public double Y;

      #region construction
      // constructor

      public CLValuePair()
      {
        this.X = 0.0;
        this.Y = 0.0;
      }

      public CLValuePair(CLValuePair p)
      {
        this.X = p.X;
        this.Y = p.Y;
      }

      public CLValuePair(double x, double y)
      {
        this.X = x;
        this.Y = y;
      }
      #endregion construction

      public void Clear()
      {
        this.X = 0.0;
        this.Y = 0.0;
      }

    }

    #endregion
    
    #region constants
    /// <summary>
    /// Size of the OPC buffer; SetOPCValue ignores any point index outside 0 to MaxNoOfPoints - 1.
    /// </summary>
    public const int MaxNoOfPoints = 16;
    #endregion constants

    #region private
    /// <summary>
    /// Current curve as CLValuePair items, kept sorted by ascending X when added through AddPoint.
    /// </summary>
    protected ArrayList _Points;
    /// <summary>
    /// OPC staging buffer, which DefaultOPCPoints fills to exactly MaxNoOfPoints entries; only the
    /// first _OPCCount of them are meaningful.
    /// </summary>
    protected ArrayList _OPCPoints;
    /// <summary>
    /// Number of points announced by the OPC count message; zero disables CompareOPCPoints.
    /// </summary>
    protected int _OPCCount;

    //Dont compare Default OPC Values
    private Boolean _DefaultX0;
    /// <summary>
    /// These four flags record that X or Y of OPC point 0 or 1 arrived as zero; once all four are
    /// set, SetOPCValue resets the buffer to the two default points.
    /// </summary>
    private Boolean _DefaultY0;
    private Boolean _DefaultX1;
    private Boolean _DefaultY1;
    #endregion

    #region construction
    // constructor

    public CLValuePairParameter()
    {
      this.Initialize();
    }

    public CLValuePairParameter(string name) : base(name)
    {
      this.Initialize();
    }

    public CLValuePairParameter(Enum name) : base(name) 
    {
      this.Initialize();
    }

    /// <summary>
    /// The OPC buffer must exist before DefaultOPCPoints runs, so the allocation order here
    /// matters.
    /// </summary>
    void Initialize()
    {
      _Points = new ArrayList();
      this.DefaultPoints();
      _OPCPoints = new ArrayList();
      this.DefaultOPCPoints();
      QuantityD = 0.01;
    }
    #endregion construction

    #region properties
    // ........................
    // property IBasicElement
    // ........................

    public override string GetXmlName() { return "ValuePairParameter"; }

    public ArrayList Points
    {
      get { return _Points; }
      // Items that are not CLValuePair are skipped, the rest are merged and sorted through
      // AddPoint, and fewer than two results fall back to the default curve before listeners are
      // notified.
      set 
      {
        this.ClearPoints();
        foreach (Object val in value)
        {
          if (val is CLValuePair)
          {
            this.AddPoint(val as CLValuePair);
          }
        }
        if (_Points.Count < 2)
        {
          this.DefaultPoints();
        }
        OnValueChanged();
      }
    }
    #endregion properties


    #region member methods
    // ........................
    // member methods
    // ........................
    public override void TransferOPCValue (bool accept)
    {
      // When accepted, an announced count of at least two copies that many buffer entries in
      // received order, bypassing AddPoint's sorting; otherwise the curve falls back to the
      // defaults.
      if (accept) 
      {
        if(_OPCCount >= 2)
        {
          int Temp = _OPCCount;
          this.ClearPoints();
          for (int i = 0; i < Temp; i++)
          {
            _Points.Add(new CLValuePair(_OPCPoints[i] as CLValuePair));
          }
        }
        else
        {
          DefaultPoints();
        }
      }

      // Whether accepted or rejected, a pending compare error is dropped so the base transfer
      // starts from no error.
      if(_ErrorCode == EParameterErrors.COMPARE_ERROR)
      {
        _ErrorCode = EParameterErrors.NONE;
      }
      base.TransferOPCValue(accept);
    }

    public void ClearPoints()
    {
      _Points.Clear();
    }


    /// <summary>
    /// The default curve is two points: (-10000, 0) and (-5000, 2).
    /// </summary>
    public void DefaultPoints()
    {
      _Points.Clear();
      this.AddPoint(-10000.0, 0.0);
      this.AddPoint(-5000.0, 2.0);
    }

    /// <summary>
    /// Insertion keeps X ascending and unique: an equal X only overwrites Y, and the first larger X
    /// marks the insert position. With points at -10000 and -5000, adding (-7000, 1) inserts at
    /// index 1, adding (-5000, 3) changes that Y to 3, and adding (0, 5) runs past the end and is
    /// appended.
    /// </summary>
    public void AddPoint(double x, double y)
    {
      int count = Points.Count;
      int i = 0;

      for (i = 0; i < count; ++i)
      {
        CLValuePair v = Points[i] as CLValuePair;
        if (v.X == x)
        {
          v.Y = y;
          break;
        }
        else if (v.X > x)
        {
          Points.Insert(i, new CLValuePair(x, y));
          break;
        }
      }
      //sort in place
      if (i == count)
      {
        Points.Add(new CLValuePair(x, y));
      }
      if(_ErrorCode == EParameterErrors.COMPARE_ERROR)
      {
        _ErrorCode = EParameterErrors.NONE;
      }
    }

    public void AddPoint(CLValuePair point)
    {
      AddPoint(point.X, point.Y);
    }

    /// <summary>
    /// Arrays of different lengths leave the curve untouched. Values go through
    /// CLDoubleParameter.QuantifyValue with the parameter's quantity, and any that fail become (0,
    /// 0); several such failures merge into one point at X = 0, because AddPoint replaces pairs
    /// with equal X.
    /// </summary>
    public void SetPoints(string[] x, string[] y)
    {
      if (x.Length != y.Length)
        return;

      this.ClearPoints();

      for (int i = 0; i < x.Length; ++i)
      {
        double px, py;
        try
        {
          px = Convert.ToDouble(CLDoubleParameter.QuantifyValue(_Quantity, x[i]));
          py = Convert.ToDouble(CLDoubleParameter.QuantifyValue(_Quantity, y[i]));
        }
        catch
        {
          px = py = 0.0;
        }
        this.AddPoint(px, py);
      }
      if (_Points.Count < 2)
      {
        this.DefaultPoints();
      }
      if(_ErrorCode == EParameterErrors.COMPARE_ERROR)
      {
        _ErrorCode = EParameterErrors.NONE;
      }
    }

    /// <summary>
    /// Fills both arrays in neutral number format, in curve order, and returns the count so callers
    /// need not read the array lengths.
    /// </summary>
    public int GetPoints(out string[] x, out string[] y)
    {
      int count = Points.Count;
      x = new string[count];
      y = new string[count];
      for (int i = 0; i < count; ++i)
      {
        x[i] = CLNumberFormatter.ToNeutralString((Points[i] as CLValuePair).X);
        y[i] = CLNumberFormatter.ToNeutralString((Points[i] as CLValuePair).Y);
      }
      return count;
    }

    /// <summary>
    /// Resets every buffer slot to (0, 0) except the first two, which mirror the default curve, and
    /// sets the count to zero, so no comparison happens until a new count arrives.
    /// </summary>
    public void DefaultOPCPoints()
    {
      _OPCPoints.Clear();
      for(int i = 0; i < MaxNoOfPoints; ++i)
      {
        _OPCPoints.Add(new CLValuePair());
      }
      (_OPCPoints[0] as CLValuePair).X = -10000.0;
      (_OPCPoints[0] as CLValuePair).Y = 0.0;
      (_OPCPoints[1] as CLValuePair).X = -5000.0;
      (_OPCPoints[1] as CLValuePair).Y = 2.0;
      
      _OPCCount = 0;
    }

    public override void SetOPCValue (string opcUrl,string opcValue)
    {
      int code = 0;
      int index = 0;
      // ParseOPCUrl yields code 0 for the count message and 1 or 2 for an X or Y value; the index
      // is zero-based.
      this.ParseOPCUrl(opcUrl, ref code, ref index);

      if (index < 0 || index >= MaxNoOfPoints)
      {
        return;
      }

      if (0 == code)  //number of points
      {
        int helpOPCCount = 0;
        try
        {
          // A count that cannot be converted is stored as zero, which turns off comparison.
          helpOPCCount = System.Convert.ToInt32(opcValue);
        }
        catch
        {
          helpOPCCount = 0;
        }
        _OPCCount = helpOPCCount;

        //If count > 2, dont compare default point
        if(helpOPCCount > 2 )
        {
            _DefaultX0 = _DefaultY0 = _DefaultX1 = _DefaultY1 = false;
        }
      }
      else if ((1 == code) ||
               (2 == code))  //specific x or y value
      {
        // Values that are not neutral doubles are ignored, but the compare step below still runs.
        if (CLNumberFormatter.IsNeutralDouble(opcValue))
        {
          double v = CLNumberFormatter.ToNeutralDouble(opcValue);
          if (code == 1)
          {
            (_OPCPoints[index] as CLValuePair).X = v;
          }
          else if (code == 2)
          {
          (_OPCPoints[index] as CLValuePair).Y = v;
          }

          if(v == 0)
          {
            if(index == 0 && code == 1)
            {
              _DefaultX0 = true;
            }
            if(index == 0 && code == 2)
            {
              _DefaultY0 = true;
            }
            if(index == 1 && code == 1)
            {
              _DefaultX1 = true;
            }
            if(index == 1 && code == 2)
            {
              _DefaultY1 = true;
            }
          }

          // All four zero flags together reset the buffer to the default points with a count of
          // two, so the comparison then runs against (-10000, 0) and (-5000, 2).
          if(_DefaultX0 && _DefaultY0 && _DefaultX1 && _DefaultY1)
          {
            this.DefaultOPCPoints();
            _OPCCount = 2;
            _DefaultX0 = _DefaultY0 = _DefaultX1 = _DefaultY1 = false;
          }
        }
      }
      // The error is recomputed only when comparison is enabled and no negative error code is set;
      // listeners are notified only when the state actually changes.
      if (_ErrorCode >= 0 && OPCCompare)
      {
        EParameterErrors err = CompareOPCPoints() ? EParameterErrors.COMPARE_ERROR : EParameterErrors.NONE;
        if (err != _ErrorCode)
        {
          _ErrorCode = err;
          OnValueChanged();
        }
      }
    }

    protected void ParseOPCUrl(string opcUrl, ref int pxy, ref int index)
    {
      // The URL must contain exactly one '/'; only the second segment is read.
      String[] str = opcUrl.Split(new char[]{'/'});  
      if(str.Length != 2)
      {
        throw new BaseException(null, -196,
					string.Format("Unrecognized OPC URL Contents in '{0}'", opcUrl));
      }
      if(str[1].StartsWith("No. of points "))
      {
        pxy = index = 0;
      }
      else if(str[1].StartsWith("Curve "))
      {
        // After the "Curve " prefix, the character at position 9 selects X or Y and the text from
        // position 10 is the one-based point number. For example, a 'Y' there followed by "5"
        // gives pxy 2 and index 4.
        index = int.Parse(str[1].Substring(10)) - 1;
        if(str[1][9] == 'X')
        {
          pxy = 1;
        }
        else if(str[1][9] == 'Y')
        {
          pxy = 2;
        }
        else
        {
          throw new BaseException(null, -196,
					string.Format("X/Y coordinates expected in  '{0}'", opcUrl));
        }
      }
      else
      {
        throw new BaseException(null, -196,
					string.Format("Unrecognized OPC URL Contents in '{0}'", opcUrl));
      }



    }

    /// <summary>
    /// Returns true for a mismatch: a different point count, or any pair whose X or Y differs
    /// exactly. A zero announced count never reports a mismatch.
    /// </summary>
    protected bool CompareOPCPoints()
    {
      if (0 != _OPCCount)
      {
        if(Points.Count != _OPCCount)
        {
          return true;
        }
        for(int i = 0; i<Points.Count; i++)
        {
          CLValuePair v = _OPCPoints[i] as CLValuePair;
          CLValuePair vh = Points[i] as CLValuePair;
          if ((v.X != vh.X) || (v.Y != vh.Y))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Curve values are checked through SetPoints and Verify, so a single string value is always
    /// accepted here.
    /// </summary>
    protected override EParameterErrors CheckValue(string str)
    {
      return EParameterErrors.NONE;
    }
    #endregion valuepair

    #region transfering
    // ........................
    // transfering
    // ........................

    public override void CopyFrom(CLMemberBase source)
    {
      if(this.DontCopy)
      {
        return; //do not overwrite any values
      }

      CLValuePairParameter p = source as CLValuePairParameter;
      if (p != null)
      {
        // The old points are replaced only when the source is also a value pair parameter; other
        // sources reach only the base copy.
        _Points.Clear();
        for (int i = 0, ie = p.Points.Count; i < ie; ++i)
        {
          // Each pair is copied, so later changes to one parameter never reach the other.
          _Points.Add(new CLValuePair(p.Points[i] as CLValuePair));
        }
      }
      base.CopyFrom(source);
    }

    public override void ReadFromXmlClass(XLSetupBase member)
    {
      if (! (member is XLValuePairParameter))
      {
        return;
      }
      XLValuePairParameter p = member as XLValuePairParameter;
      // An absent or empty interpolation list keeps the current curve; otherwise points are
      // rebuilt through AddPoint, so they come out sorted and without duplicate X values.
      if (p.Interpolation != null && p.Interpolation.Length > 0)
      {
        this.ClearPoints();

        for (int i = 0; i < p.Interpolation.Length; ++i)
        {
          this.AddPoint(p.Interpolation[i].X, p.Interpolation[i].Y);
        }
      }
      base.ReadFromXmlClass(member);
    }

    public override void SaveToXml(CLXmlElement element)
    {
      CLXmlElement whereMeasurementToPut = null;
      CLXmlElement element2;
      // An element whose name ends with "Parameter" is written into directly; any other element
      // gets a new ValuePairParameter child first.
      if (!element.LocalName.EndsWith("Parameter"))
      {
        whereMeasurementToPut = element.AppendChild(this.GetXmlName());
      }
      else
      {
        whereMeasurementToPut = element;
      }

      base.SaveToXml(whereMeasurementToPut);
      // Each point is written as a Point child with its position, X and Y in neutral format, after
      // the base attributes.
      element2 = whereMeasurementToPut.AppendChild("Interpolation");
      for (int i = 0; i < _Points.Count; ++i)
      {
        CLXmlElement element3 = element2.AppendChild("Point");
        element3.AppendAttribute("Index", i.ToString());
        element3.AppendAttribute("X", CLNumberFormatter.ToNeutralString((_Points[i] as CLValuePair).X));
        element3.AppendAttribute("Y", CLNumberFormatter.ToNeutralString((_Points[i] as CLValuePair).Y));
      }
    }
    #endregion transfering

    #region IValues
    // ........................
    // IValues
    // ........................
    public override string Val
    {
      // Shows only the point count, for example "(3 Points)".
      get { return String.Format("({0} Points)", _Points.Count); }
      // The assigned text is ignored; the setter only clears a pending compare error.
      set
      {
        if (_ErrorCode == EParameterErrors.COMPARE_ERROR)
        {
          _ErrorCode = EParameterErrors.NONE;
        }
      }
    }
    public override string OPCVal
    {
      get { return String.Format("({0} Points)", _OPCCount); }
      // Assignments are ignored; the OPC value is built only from SetOPCValue messages.
      set
      {
      }
    }

    #endregion IValues

    #region IVerifiable

    /// <summary>
    /// Verify current element 
    /// </summary>
    /// <returns>if Error produces error messages, if warnings produces warning messages otherwise returns null</returns>
    public Validation.XLMessage[] Verify()
    {
      // need primary measurement to check whether its displ
      CLPrimaryMeasurement pm = this.Owner as CLPrimaryMeasurement;
      if (pm == null)
        return null;

      // nothing to check - inactive pm
      if (!pm.Active)
        return null;

      // check if displ
      CLLookupParameter lup = pm.ParameterList[EPrimaryMeasurementParameterNames.DisplMode] as CLLookupParameter;
      if (lup == null)
        return null;

      // Only these three display-mode lookup ids lead to a curve check; every other mode returns
      // no messages.
      if (lup.LookupId != "ConeDiff_ExpansionA-B" &&
          lup.LookupId != "ConeDiff_ExpansionA_B" &&
          lup.LookupId != "CollarDifferentialExpansion"
          )
        return null;

      // need channel to check minmax
      CLChannel channel = pm.Owner as CLChannel;
      if (channel == null)
        return null;

      // The check also requires the owning channel's unit lookup to be "mV".
      lup = channel.ParameterList[EChannelParameterNames.Unit] as CLLookupParameter;
      if (lup.LookupId != "mV")
        return null;

      // need points first
      ArrayList points = this.Points;
      if (points == null)
        return new Validation.XLMessage[] { new Validation.XLMessage(Validation.XTMessageType.Error, "Points shoud be initialized!!!") };

      // collect errors/warnings here
      ArrayList messages = new ArrayList();

      bool hasWarning = false;
      bool hasError = false;

      // min max from sensor
      double minRange = -1e37;
      double maxRange = 1e37;
      if (this.Min != null && this.Min.Length > 0)
        minRange = this.MinD;
      if (this.Max != null && this.Max.Length > 0)
        maxRange = this.MaxD;

      // OK range from channel
      bool hasRangeError = false;
      double minOKRange = -1e37;
      double maxOKRange = 1e37;
      CLParameterBase param;
      // The channel's OK limits are multiplied by 1000 before they are compared with X, so an
      // OkLow of -20 gives a lower bound of -20000.
      param = (this.Owner.Owner as CLElementBase).ParameterList[EChannelParameterNames.OkLow];
      if (param != null)
        minOKRange = param.D * 1000;
      param = (this.Owner.Owner as CLElementBase).ParameterList[EChannelParameterNames.OkHigh];
      if (param != null)
        maxOKRange = param.D * 1000;


      // check min/max
      foreach (CLValuePair val in points)
      {
        if (val.X < minRange || val.X > maxRange)
          hasError = true;

        if (val.X < minOKRange || val.X > maxOKRange)
          hasRangeError = true;

        if (val.X >= 0)
          hasWarning = true;
      }

      if (hasRangeError)
        messages.Add(new Validation.XLMessage(Validation.XTMessageType.Error, "X-Values of Linearization Curve violate OK range"));
      if (hasError)
        messages.Add(new Validation.XLMessage(Validation.XTMessageType.Error, "X-Values of Linearization Curve violate Min/Max range"));
      if (hasWarning)
        messages.Add(new Validation.XLMessage(Validation.XTMessageType.Error, "X-Values of Linearization Curve must be negative"));

      // Null rather than an empty array signals that there is nothing to report.
      if (messages.Count > 0)
        return (Validation.XLMessage[])messages.ToArray(typeof(Validation.XLMessage));

      return null;
    }
    #endregion IVerifiable

  }
  #endregion value pair parameter

  #region view Layout
  [CLXmlNodeNameAttribute("ViewLayout")]
  public class CLViewLayout : CLLayoutBase
  {
    #region construction

    public CLViewLayout()
    {
      Initialize();
    }

    public CLViewLayout(IOwner owner)
      : base(owner)
    {
      Initialize();
    }

    void Initialize()
    {

    }
    #endregion construction

    #region properties
    public override string GetXmlName() { return "ViewLayout"; }

    #endregion properties

    #region member methods
    public override void Clear()
    {
      base.Clear();
    }

    /// <summary>
    /// An empty layout writes nothing at all; otherwise the base content goes under a new
    /// ViewLayout child.
    /// </summary>
    public override void SaveToXml(CLXmlElement element)
    {
      if (this.IsEmpty)
        return;

      CLXmlElement layoutRoot = element.AppendChild(this.GetXmlName());
      base.SaveToXml(layoutRoot);
    }
    #endregion member methods
  }
  #endregion view Layout

  #endregion Compass classes

}
