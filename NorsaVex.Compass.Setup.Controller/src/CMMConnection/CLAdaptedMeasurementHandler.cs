/*
 * Turns one adapted measurement of the setup data model into the elements of a CMM configuration
 * written through CLCMMConfig. It writes a SampleInputBlock with channels and value parameters,
 * register-table entries, a Sequencer of timed requests, and a ProcessingSequence chain for each
 * measurement. The static entry points OutputRegisterTable, OutputMachineApplication and
 * OutputSequencer walk the measurements of one machine state and create a handler for each. Within
 * a sequence, each block method takes the register id of the previous block and returns the id of
 * its own output, so the order of calls decides how blocks are wired. Most problems are recorded
 * with stream.AddError, often followed by placeholder elements, and output continues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
  /// <summary>Underling CMM handler for CLAdaptedMeasurement.</summary>
  public class CLAdaptedMeasurementHandler : CLMeasurementHandler
  {
    /// <summary>Value of invalid double limit</summary>
    public const double INVALID_VALUE = -1e+37;

    /// <summary>Alarm formatting string for threshold alarms</summary>
    private const String AlarmValueFormat = "G5";

    /// <summary>variable Measurement</summary>
    protected CLAdaptedMeasurement _Measurement;

    /// <summary>Constructor of CLAdaptedMeasurementHandler</summary>
    /// <param name="member">CLAdaptedMeasurement object with data.</param>
    public CLAdaptedMeasurementHandler(CLAdaptedMeasurement member)
    {
      // Every instance output method reads this measurement through the Measurement property. The
      // parameterless constructor leaves it null, so it must be assigned before any instance
      // method runs, because those methods dereference it without a check.
      _Measurement = member;
    }

    /// <summary>Empty constructor</summary>
    public CLAdaptedMeasurementHandler()
    { }

    /// <summary>property Measurement</summary>
    public CLAdaptedMeasurement Measurement
    {
      get { return _Measurement; }
      set { _Measurement = value; }
    }

    /// <summary>flag enum for local CLAdaptedMeasurementHandler method call</summary>
    [Flags]
    public enum EBlockType
    {
      /// <summary>Absolute measurements</summary>
      absolute = 0,

      /// <summary>Tracking measurements</summary>
      tracking = 1,

      /// <summary>Transfer function measurements</summary>
      tf = 2,

      /// <summary>Transient unbalance measurements</summary>
      dut = 4
    }

    /// <summary>Outputs the adapted measurement signal channels and the value parameter based on measurement type. </summary>
    /// <param name="stream">The stream.</param>
    public void OutputSystemInputBlock(CLCMMConfig stream)
    {
      // When FindValidGeneratorFile returns an id, the measurement is written as a generator block
      // in place of a sample input block, and nothing below runs for it.
      String fileId = FindValidGeneratorFile(Measurement);

      if (fileId != null)
      {
        OutputGeneratorBlock(stream, Measurement, EGeneratorInputType.Sample, fileId);
        return;
      }
      // Finds the channel, its module and the device that carries the IP address. A module of type
      // CLSMM sits inside another element, so that element's owner is the device; any other module
      // is itself the device.
      CLChannel channel = null;
      CLModule module = null;
      CLElementBase owner = null;
      channel = Measurement.Channel;
      if (channel != null)
        module = channel.Owner as CLModule;
      if (module is CLSMM)
        owner = module.Owner as CLElementBase;
      else
        owner = module;
      // If any link of channel, module or owner is missing, only an error is recorded and no
      // SampleInputBlock is opened, so this measurement gets no input block.
      if (channel == null || module == null || owner == null)
      {
        stream.AddError("Measurement can not reach its Owner objects");
        return;
      }
      int id;
      // Complex measurements share one input block per machine state, so their id comes from the
      // owning state; every other kind has its own id. OutputRegisterTable and OutputSequencer
      // make the same choice, so their ids point at this block.
      if (Measurement.MeasurementKind == EMeasurementKind.mkComplex)
        id = stream.FindIdOfObject(Measurement.Owner as CLElementBase);
      else
        id = stream.FindIdOfObject(Measurement);
      stream.StartTag("SampleInputBlock", "ID", id.ToString());
      // The alias joins the machine node name and the measurement's full name with a backslash,
      // e.g. node Pump and full name X1 give Measurement 'Pump\X1'.
      stream.AddTag("Alias", String.Format("Measurement '{0}\\{1}'", channel.Machine.NodeName, Measurement.FullName));
      // The IP address parameter is read with the enum that matches the device type: CLVim devices
      // use EVimParameterNames, all others EVC6000ParameterNames.
      if (owner is CLVim)
        stream.AddParameter(owner, EVimParameterNames.Device_IPAddress, "IPAddress");
      else
        stream.AddParameter(owner, EVC6000ParameterNames.Device_IPAddress, "IPAddress");

      // A segment measurement takes its Primary from the channel named by
      // Reference_Trigger_Channel when that reference is a channel. Any other measurement, or a
      // segment without such a reference, uses its own channel.
      CLChannel refChannel = channel;
      if (Measurement.MeasurementKind == EMeasurementKind.mkSegment)
      {
        CLReferenceParameter refParam = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Trigger_Channel] as CLReferenceParameter;
        if (refParam != null && refParam.Reference is CLChannel)
          refChannel = refParam.Reference as CLChannel;
      }
      // Only the first primary measurement on the reference channel that is active, visible in
      // both senses and of kind mkPrimary is written, and the loop stops there. If none qualifies,
      // no Primary tag appears.
      foreach (Object obj in refChannel.ElementList)
      {
        CLPrimaryMeasurement primaryMeas = obj as CLPrimaryMeasurement;
        if (primaryMeas != null && primaryMeas.Active && primaryMeas.ResVisible &&  primaryMeas.HierVisible && primaryMeas.MeasurementKind == EMeasurementKind.mkPrimary)
        {
          id = stream.FindIdOfObject(primaryMeas);
          stream.AddTag("Primary", "ID", id.ToString());
          break;
        }
      }

      // Complex measurements always get the vector value block, whatever their MeasurementType.
      // For every other kind the type selects the value block.
      if (Measurement.MeasurementKind == EMeasurementKind.mkComplex)
        Output_vec_InputBlock(stream, module, channel);
      else
      {
        switch (Measurement.MeasurementType)
        {
          // These types write no signal channel and no value parameters. Their SampleInputBlock
          // carries only the ID, the alias, the IP address and an optional Primary.
          case EAdaptedMeasurementType.wDevice:
          case EAdaptedMeasurementType.rpm:
          case EAdaptedMeasurementType.gsProcessDevice:
          case EAdaptedMeasurementType.os:
            break;
          case EAdaptedMeasurementType.rmFftDevice:
            Output_as_InputBlock(stream, module, channel);
            break;
          case EAdaptedMeasurementType.gsEnvelopeSpectrumDevice:
            Output_sed_InputBlock(stream, module, channel);
            break;
          case EAdaptedMeasurementType.rmCpbDevice:
            // The number passed here ends up in the ValueType text and in the band parameter
            // names, e.g. 70 gives cpb 70% with Cpb70LowerBand and Cpb70UpperBand.
            Output_cpb_InputBlock(stream, 70, module, channel);
            break;
          case EAdaptedMeasurementType.rmCpbDevice23:
            Output_cpb_InputBlock(stream, 23, module, channel);
            break;
          case EAdaptedMeasurementType.rmCpbDevice6:
            Output_cpb_InputBlock(stream, 6, module, channel);
            break;
          case EAdaptedMeasurementType.rmTriggeredAverageDevice:
            Output_dut_InputBlock(stream, module, channel);
            break;            
          case EAdaptedMeasurementType.rmScalarDevice:
            Output_bp_InputBlock(stream, module, channel);
            break;
          case EAdaptedMeasurementType.wRpmDevice:
            Output_drpm_InputBlock(stream, module, channel);
            break;
          case EAdaptedMeasurementType.wSamplerDevice:
            Output_gdc_InputBlock(stream, module, channel);
            break;
          case EAdaptedMeasurementType.rmPfpDevice:
          case EAdaptedMeasurementType.rmBcoDevice:
          // All four segment-like types share the seg block, which can list several hydro
          // channels.
          case EAdaptedMeasurementType.rmSegDevice:
          case EAdaptedMeasurementType.rmLegacySegDevice:
            Output_seg_InputBlock(stream, module, channel);
            break;
          // Any type not listed above stops the whole output with an exception that names the
          // type.
          default:
            throw new Exception("Unknown MeasurementType " + Measurement.MeasurementType.ToString()
              + " in AdaptedMeasurementHandler!");
        }
      }
      // Closes the SampleInputBlock opened above.
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the FFT &lt;ABSOLUTE&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for FFT &lt;ABSOLUTE&gt; measurement.</param>
    public void Output_as_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      Boolean trkFFT = false;
      CLParameterBase parTrk = Measurement.ParameterList[EAdaptedMeasurementParameterNames.FilterType];
      // FFT measurements are split on the FilterType lookup. When its value equals the item id the
      // lookup list gives for tracking, the order-based variant with a trigger channel is written.
      // Any other value, or a missing parameter, gives the absolute variant.
      if(parTrk != null && parTrk.Val == DataModel.LookupLists.CLLookupListProvider.GetItem((parTrk as CLLookupParameter).LookupName, "tracking", "ItemID", "UserInterface"))
      {
        trkFFT = true;
      }
      if(trkFFT)
        Output_as_trk_InputBlock(stream, module, channel);
      else
        Output_as_abs_InputBlock(stream, module, channel);
    }

    /// <summary>Outputs the sample input block for the FFT &lt;ABSOLUTE&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for FFT &lt;ABSOLUTE&gt; measurement.</param>
    public void Output_as_abs_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // The absolute variant has no trigger channel, and its span comes from AbsoluteSpan, whereas
      // the tracking variant uses OrderSpan.
      OutputSignalChannel(stream, channel);
      stream.AddTag("ValueType", "as-abs");
      stream.StartTag("AsAbsValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfLines, "NumberOfLines");
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.Weighting, "Weighting");
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AveragingOverlap, "AveragingOverlap", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AbsoluteSpan, "AbsoluteSpan");
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the FFT &lt;TRACKING&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for FFT &lt;TRACKING&gt; measurement.</param>
    public void Output_as_trk_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // Tracking FFT adds the trigger channel taken from Reference_Trigger_Channel and the
      // TriggerMultiplier and TriggerDivider parameters. It gives its span in orders (OrderSpan)
      // rather than as AbsoluteSpan.
      OutputSignalChannel(stream, channel);
      OutputTriggerChannel(stream);
      stream.AddTag("ValueType", "as-trk");
      stream.StartTag("AsTrkValueParameter");
      OutputDimension(stream, module);

      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfLines, "NumberOfLines");
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.Weighting, "Weighting");
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AveragingOverlap, "AveragingOverlap", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerMultiplier, "TriggerMultiplier", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDivider, "TriggerDivider", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.OrderSpan, "OrderSpan");
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the SED measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for SED measurement.</param>
    public void Output_sed_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // SED reuses the absolute FFT parameters, but writes AbsoluteSpan under the name
      // FrequencySpan and adds the lower and upper envelope frequencies.
      OutputSignalChannel(stream, channel);
      stream.AddTag("ValueType", "sed");
      stream.StartTag("SedValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfLines, "NumberOfLines");
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.Weighting, "Weighting");
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AveragingOverlap, "AveragingOverlap", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AbsoluteSpan, "FrequencySpan");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LowerEnvelopeFrequency, "LowerEnvelopeFrequency");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.UpperEnvelopeFrequency, "UpperEnvelopeFrequency");
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for a CPB measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="octave">Octave for CPB measuremrnt</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for a CPB measurement.</param>
    public void Output_cpb_InputBlock(CLCMMConfig stream, int octave, CLModule module, CLChannel channel)
    {
      // CPB blocks carry no line count and no averaging count. OutputMeasTime writes the averaging
      // time rounded up instead, and each band limit sits in its own LowerBand or UpperBand
      // wrapper.
      OutputSignalChannel(stream, channel);
      stream.AddTag("ValueType", String.Format("cpb {0}%", octave));
      stream.StartTag("CpbValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      OutputMeasTime(stream);

      stream.StartTag("LowerBand");
      // The tag name depends on the bandwidth, e.g. 23 gives Cpb23LowerBand, while the value
      // always comes from the CpbLowerBand parameter.
      String parName = String.Format("Cpb{0}LowerBand", octave);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.CpbLowerBand, parName);
      stream.EndTag();

      stream.StartTag("UpperBand");
      parName = String.Format("Cpb{0}UpperBand", octave);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.CpbUpperBand, parName);
      stream.EndTag();

      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the TRIGGERED AVERAGE measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for TRIGGERED AVERAGE measurement.</param>
    public void Output_dut_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // Two separate choices are made here. FilterType picks tracking or absolute, as for FFT, and
      // AveragingMode picks triggered or free averaging.
      Boolean trkDut = false;
      CLParameterBase par = Measurement.ParameterList[EAdaptedMeasurementParameterNames.FilterType];

      if (par != null && par.Val == DataModel.LookupLists.CLLookupListProvider.GetItem((par as CLLookupParameter).LookupName, "tracking", "ItemID", "UserInterface"))
      {
        trkDut = true;
      }
      Boolean triggeredAverage = false;
      CLLookupParameter avgMode = Measurement.ParameterList[EAdaptedMeasurementParameterNames.AveragingMode] as CLLookupParameter;
      // A missing AveragingMode, or one that is not a lookup parameter, is reported as an error,
      // but output continues with non-triggered averaging.
      if (avgMode == null)
        stream.AddError("Parameter 'AvgMode' for element 'TriggeredAverage' nonexisting or empty");
      else if (avgMode.LookupId == "triggered")
        triggeredAverage = true;

      if (trkDut)
        Output_dut_trk_InputBlock(stream, module, channel, triggeredAverage);
      else
        Output_dut_abs_InputBlock(stream, module, channel, triggeredAverage);
    }

    /// <summary>Outputs the sample input block for the TRIGGERED AVERAGE &lt;ABSOLUTE&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for TRIGGERED AVERAGE &lt;ABSOLUTE&gt; measurement.</param>
    /// <param name="triggered"></param>
    public void Output_dut_abs_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel, bool triggered)
    {
      // Writes two Channel elements: the measured channel, then the reference channel from
      // Reference_System_Channel. If that reference is missing, OutputSignalChannel records an
      // error and writes a placeholder with zeros.
      CLChannel referenceChannel = null;
      OutputSignalChannel(stream, channel);
      CLReferenceParameter refParam = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_System_Channel] as CLReferenceParameter;
      if (refParam != null)
      {
        referenceChannel = refParam.Reference as CLChannel;
      }
      OutputSignalChannel(stream, referenceChannel);
      // In the absolute variant the trigger channel is written only for triggered averaging; the
      // tracking variant always writes it.
      if (triggered)
      {
        OutputTriggerChannel(stream);
      }
      stream.AddTag("ValueType", "dut-abs");
      stream.StartTag("DutAbsValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages");
      // In the absolute variant the span and band limits come from parameters given in frequency:
      // AbsoluteSpan and Lower/UpperLimitingFrequency.
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AbsoluteSpan, "TimeSpan");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LowerLimitingFrequency, "LowerLimitingFrequency");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.UpperLimitingFrequency, "UpperLimitingFrequency");
      // TriggerDelay is written only when averaging is triggered. Otherwise the flag is written as
      // false, with no delay.
      if (triggered)
      {
        stream.AddTag("TriggeredAverage", "true");
        stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDelay, "TriggerDelay", 1.0);
      }
      else
      {
        stream.AddTag("TriggeredAverage", "false");
      }
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfTimesamples, "NumberOfTimesamples", true, "1024");

      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the TRIGGERED AVERAGE &lt;TRACKING&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for TRIGGERED AVERAGE &lt;TRACKING&gt; measurement.</param>
    /// <param name="triggered"></param>
    public void Output_dut_trk_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel, bool triggered)
    {
      CLChannel referenceChannel = null;
      OutputSignalChannel(stream, channel);
      CLReferenceParameter refParam = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_System_Channel] as 
        CLReferenceParameter;
      if (refParam != null)
        referenceChannel = refParam.Reference as CLChannel;

      OutputSignalChannel(stream, referenceChannel);
      // The tracking variant always writes the trigger channel. Its span, limits and delay are
      // taken from order-based parameters: OrderSpan, Lower/UpperLimitingOrder and
      // TriggerDelayOrders.
      OutputTriggerChannel(stream);
      stream.AddTag("ValueType", "dut-trk");
      stream.StartTag("DutTrkValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages");
      // OrderSpan is written under the tag name TimeSpan, the same tag the absolute variant fills
      // from AbsoluteSpan.
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.OrderSpan, "TimeSpan");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LowerLimitingOrder, "LowerLimitingOrder");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.UpperLimitingOrder, "UpperLimitingOrder");
      
      if (triggered)
      {
        stream.AddTag("TriggeredAverage", "true");
        // The delay comes from TriggerDelayOrders here, but it is still written under the name
        // TriggerDelay.
        stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDelayOrders, "TriggerDelay", 1.0);
      }
      else
      {
        stream.AddTag("TriggeredAverage", "false");
      }

      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerMultiplier, "TriggerMultiplier", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDivider, "TriggerDivider", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfTimesamples, "NumberOfTimesamples", true, "1024");

      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the Scalar (Fix-Speed) measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for Scalar (Fix-Speed) measurement.</param>
    public void Output_bp_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      OutputSignalChannel(stream, channel);
      // A second Channel element for the reference channel is written only for some detector
      // types. A missing DetectorType parameter skips it.
      CLLookupParameter par = Measurement.ParameterList[EMeasurementParameterNames.DetectorType] as CLLookupParameter;
      if (par != null)
      {
        // The test is a substring search in this comma-separated text, so any lookup id that
        // occurs inside the text matches, e.g. Smax or Max_X_Y_rms.
        if ("Smax,Max_X_Y_rms,Max_X_Y_Pk,Max_X_Y_PP".Contains(par.LookupId))
        {
          CLChannel referenceChannel = null;
          CLReferenceParameter refParam = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_System_Channel] as CLReferenceParameter;
          if (refParam != null)
            referenceChannel = refParam.Reference as CLChannel;
          OutputSignalChannel(stream, referenceChannel);
        }
      }
      stream.AddTag("ValueType", "bp");
      stream.StartTag("BpValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      OutputMeasTime(stream);
      // The band limits are read with the EPrimaryMeasurementParameterNames keys, not the
      // adapted-measurement keys that the triggered-average blocks use.
      stream.AddParameter(Measurement, EPrimaryMeasurementParameterNames.LowerLimitingFrequency, "LowerLimitingFrequency");
      stream.AddParameter(Measurement, EPrimaryMeasurementParameterNames.UpperLimitingFrequency, "UpperLimitingFrequency");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LoggingInterval, "DeviceUpdateRate", 1000, 1);

      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the REV SPEED measurement to the CMM file.</summary>
    /// <remarks>Original comment: Outputs the sample input block for the REV SPEED &lt;TRACKING&gt; measurement to the CMM file.</remarks>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for REV SPEED &lt;TRACKING&gt; measurement.</param>
    public void Output_drpm_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      CLMachine machine = channel.Machine;
      OutputSignalChannel(stream, channel);
      // The rpm block passes the measured channel itself as the trigger channel. Its trigger
      // ChanNum therefore comes from that channel's Signal_AlertLimit and not from
      // Reference_Trigger_Channel.
      OutputTriggerChannel(stream, channel);
      stream.AddTag("ValueType", "rpm");
      stream.StartTag("RpmValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerMultiplier, "TriggerMultiplier");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDivider, "TriggerDivider");
      // DeviceUpdateRate is computed here rather than copied: for wRpmDevice it can be shortened
      // to the speed-delay time by GetSmallerLoggingInterval, and it is then formatted with
      // CLNumberFormatter.
      var deviceUpdateRate = GetSmallerLoggingInterval(Measurement);
      stream.AddTag("DeviceUpdateRate", CLNumberFormatter.ToCMMString(deviceUpdateRate));
      stream.EndTag();
    }

    /// <summary>Determines the smaller value of the CPB measurement logging interval and the vibration limit alarm enable time- or speed-delay to be used for scalar measurement update interval</summary>
    /// <param name="member">member object, in this case a CLAdaptedMeasurement.</param>
    public static double GetSmallerLoggingInterval(CLElementBase member)
    {
      // Returns 0 for anything that is not an adapted measurement. It also starts from 0 when
      // LoggingInterval is absent or is not a physical parameter.
      var adaptedMeasurement = member as CLAdaptedMeasurement;
      if (adaptedMeasurement == null)
      {
        return 0;
      }

      var smallestLoggingInterval = 0.0;
      smallestLoggingInterval =
        (member.ParameterList[EAdaptedMeasurementParameterNames.LoggingInterval] as CLPhysicalParameter)?.D ?? 0;

      // Every type except wRpmDevice gets LoggingInterval multiplied by 1000, e.g. 2.5 gives 2500.
      if (adaptedMeasurement.MeasurementType != EAdaptedMeasurementType.wRpmDevice)
      {
        return smallestLoggingInterval * 1000;
      }

      // For wRpmDevice with the VibrationLimitSpeedDelay switch on, a positive delay time shorter
      // than the logging interval replaces it. For example, interval 10 with delay 2 returns 2000,
      // while delay 0 or delay 12 keeps 10000.
      var limitTimeDelayEnable =
        adaptedMeasurement.ParameterList[EAdaptedMeasurementParameterNames.VibrationLimitSpeedDelay];
      if (limitTimeDelayEnable != null && limitTimeDelayEnable.B)
      {
        var limitTimeDelay =
          member.ParameterList[EAdaptedMeasurementParameterNames.VibrationLimitSpeedDelayTime] as
          CLPhysicalParameter;
        // If the switch is on but there is no physical delay-time parameter, the plain logging
        // interval is returned.
        if (limitTimeDelay == null)
        {
          return smallestLoggingInterval * 1000;
        }

        if (limitTimeDelay.D > 0 && limitTimeDelay.D < smallestLoggingInterval)
        {
          smallestLoggingInterval = limitTimeDelay.D;
        }
      }

      return smallestLoggingInterval * 1000;
    }

    /// <summary>Outputs the sample input block for the DC (gated) &lt;SAMPLER&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for DC (gated) &lt;SAMPLER&gt; measurement.</param>
    public void Output_gdc_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // Gated DC differs from the CPB and vector blocks: AveragingTime goes through AddParameter
      // instead of OutputMeasTime, and no DetectorType is written.
      OutputSignalChannel(stream, channel);
      OutputTriggerChannel(stream);
      stream.AddTag("ValueType", "dcgated");
      stream.StartTag("GatedDcValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.AverageingTime, "AveragingTime", 1000, 1);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerMultiplier, "TriggerMultiplier", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDivider, "TriggerDivider", 1.0);
      
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LoggingInterval, "DeviceUpdateRate", 1000, 1);
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the VECTOR &lt;COMPLEX&gt; measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for VECTOR &lt;COMPLEX&gt; measurement.</param>
    public void Output_vec_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // The vector block is used for every complex measurement. It combines the trigger channel
      // and TriggerMultiplier/Divider with DetectorType and the averaging time rounded up.
      OutputSignalChannel(stream, channel);
      OutputTriggerChannel(stream);
      stream.AddTag("ValueType", "vec");
      stream.StartTag("VecValueParameter");
      OutputDimension(stream, module);
      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      OutputMeasTime(stream);

      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerMultiplier, "TriggerMultiplier", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDivider, "TriggerDivider", 1.0);

      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LoggingInterval, "DeviceUpdateRate", 1000, 1);
      stream.EndTag();
    }

    /// <summary>Outputs the sample input block for the DEMODULATION measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module">Parent module (CLVC6000, CLVim or CLSMM) object.</param>
    /// <param name="channel">Incoming CLSignalChannel object for DEMODULATION measurement.</param>
    public void Output_seg_InputBlock(CLCMMConfig stream, CLModule module, CLChannel channel)
    {
      // Writes one Channel element for each channel from FindHydroChannels, in that order. A
      // measurement with no connected parameters falls back to its own channel.
      foreach(CLChannel c in FindHydroChannels(Measurement))
        OutputSignalChannel(stream, c);
      OutputTriggerChannel(stream);
      stream.AddTag("ValueType", "seg");
      // Unlike every other value block in this file, the seg block writes no MeasurementDimension.
      stream.StartTag("SegValueParameter");

      stream.AddParameter(Measurement, EMeasurementParameterNames.DetectorType, "DetectorType");
      stream.AddParameter(Measurement, EMeasurementParameterNames.NumberOfAverages, "NumberOfAverages", 1, 1);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfPoles, "NumberOfPoles");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.FirstPoleAngle, "FirstPoleAngle");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.PoleNumbering, "PoleNumbering");

      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LoggingInterval, "DeviceUpdateRate", 1000, 1);
      stream.EndTag();
    }

    /// <summary>Outputs the signal channel identification to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="channel">Incoming CLSignalChannel object to verify if it is assigned to the measurement.</param>
    public void OutputSignalChannel(CLCMMConfig stream, CLChannel channel)
    {
      // Uses the default element name Channel; the overload below lets a caller choose another
      // tag.
      OutputSignalChannel(stream, "Channel", channel);
    }

    /// <summary>Outputs the signal channel identification to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="tag">The CPP file identification tag.</param>
    /// <param name="channel">Incoming CLSignalChannel object to verify if it is assigned to the measurement.</param>
    public void OutputSignalChannel(CLCMMConfig stream, String tag, CLChannel channel)
    {
      // Uses the same owner lookup as OutputSystemInputBlock: the owner of a CLSMM module is the
      // device, and any other module is the device itself.
      CLModule module = null;
      CLElementBase owner = null;

      if (channel != null)
      {
        module = channel.Owner as CLModule;
      }
      if (module is CLSMM)
      {
        owner = module.Owner as CLElementBase;
      }
      else
        owner = module;
      // Missing links still produce the element, with SmmSlot and ChanNum set to 0, so the channel
      // entry is present. The error is recorded first.
      if (channel == null || module == null || owner == null)
      {
        stream.AddError(String.Format("Setup data for element '{0}' nonexisting or empty", tag));
        stream.StartTag(tag);
        stream.AddTag("SmmSlot", "0");
        stream.AddTag("ChanNum", "0");
        stream.EndTag();
        return;
      }
      stream.StartTag(tag);
      // CLVim devices always report slot 0. For any other device the module's Index is the slot.
      if (owner is CLVim)
      {
        stream.AddTag("SmmSlot", "0");
      }
      else
      {
        stream.AddTag("SmmSlot", module.Index.ToString());
      }
      // Only channel numbers 0 to 11 are accepted, after the cast to int. A value such as 12 or -1
      // records an error and writes 0.
      int chanNum = (int)channel.ChannelNumber;
      if (chanNum >= 0 && chanNum < 12)
      {
        stream.AddTag("ChanNum", chanNum.ToString());
      }
      else
      {
        stream.AddError(String.Format("ChannelNumber {0} is invalid", chanNum));
        stream.AddTag("ChanNum", "0");
      }
      // Sensor type and sensor angle are written only when a unit entry exists and the channel has
      // a Device_SensorType parameter. ChannelDimension is also skipped when the unit's Dim is
      // empty.
      UnitEntry unit = FindUnitEntry(channel);
      if (unit != null && channel.ParameterList[EChannelParameterNames.Device_SensorType] != null)
      {
        stream.AddParameter(channel, EChannelParameterNames.Device_SensorType, "SensorType");
        stream.AddParameter(channel, EChannelParameterNames.Device_SensorAngle, "SensorAngle", 1.0);
        if (!String.IsNullOrEmpty(unit.Dim))
          stream.AddTag("ChannelDimension", unit.Dim);
      }
      stream.EndTag();
    }

    /// <summary>Retrieves the alert limit in the Tachometer element and asigns to channel with SmmSlot and ChanNum</summary>
    /// <param name="stream">The CMM file stream.</param>
    private void OutputTriggerChannel(CLCMMConfig stream)
    {
      CLChannel channel = null;
      // Reads the trigger channel from Reference_Trigger_Channel. A missing reference, or one that
      // is not a channel, passes null on, which the overload turns into an error and a zero
      // placeholder.
      CLReferenceParameter par = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Trigger_Channel] as CLReferenceParameter;
      if (par != null)
      {
        channel = par.Reference as CLChannel;
      }
      OutputTriggerChannel(stream, channel);
    }

    /// <summary>Retrieves the alert limit in the Tachometer element and asigns to channel with SmmSlot and ChanNum</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="channel">Incoming CLSignalChannel object to verify if it is Tachometer(SSMMUserAlertLimit) measurement.</param>
    private void OutputTriggerChannel(CLCMMConfig stream, CLChannel channel)
    {
      if (channel != null)
      {
        // SmmSlot is the SMM's Index only when the channel sits directly in a CLSMM; any other
        // owner gives 0.
        int smmSlot = 0;
        if (channel.Owner is CLSMM)
          smmSlot = (channel.Owner as CLSMM).Index;
        stream.StartTag("TriggerChannel");
        int chanNum = -1;
        stream.AddTag("SmmSlot", smmSlot.ToString());
        // ChanNum is not the channel's own number but the integer value of its Signal_AlertLimit
        // parameter. If the channel lacks that parameter, its first element is tried instead, but
        // only when it is a Triggerwert primary measurement.
        CLParameterBase ulPar = channel.ParameterList[EChannelParameterNames.Signal_AlertLimit];
        if (ulPar == null)
        {
          CLPrimaryMeasurement primarySpeed = channel.ElementList[0] as CLPrimaryMeasurement;
          if (primarySpeed != null && primarySpeed.MeasurementType == EPrimaryMeasurementType.Triggerwert)
          {
            ulPar = primarySpeed.ParameterList[EChannelParameterNames.Signal_AlertLimit];
          }
        }
        // If neither place has the parameter, chanNum stays -1.
        if (ulPar != null)
        {
          chanNum = ulPar.I;
        }
        // Under a CLVim owner one is subtracted, e.g. 3 becomes 2, and the -1 fallback becomes -2.
        if (channel.Owner is CLVim)
          chanNum--;
        stream.AddTag("ChanNum", chanNum.ToString());
      }
      else
      {
        // Placeholder used when there is no trigger channel. TriggerChannel is left open here and
        // closed by the shared EndTag below.
        stream.AddError("Channel for element 'TriggerChannel' not found");
        stream.StartTag("TriggerChannel");
        stream.AddTag("SmmSlot", "0");
        stream.AddTag("ChanNum", "0");
      }

      // Both branches share this tail, which adds the sensor data and closes TriggerChannel.
      UnitEntry unit = FindUnitEntry(channel);
      if (unit != null && channel.ParameterList[EChannelParameterNames.Device_SensorType] != null)
      {
        stream.AddParameter(channel, EChannelParameterNames.Device_SensorType, "SensorType");
        stream.AddParameter(channel, EChannelParameterNames.Device_SensorAngle, "SensorAngle", 1.0);
        if (!String.IsNullOrEmpty(unit.Dim))
          stream.AddTag("ChannelDimension", unit.Dim);
      }
      stream.EndTag();
    }

    /// <summary>Writes adapted measurements to register table of CMM file.</summary>
    public static void OutputRegisterTable(CLCMMConfig stream, CLMachineHandler.HandlerMachineState state)
    {
      // Writes one IDItem for each qualifying measurement. Process-value, rpm and os types and the
      // sensor kind are skipped. A complex measurement is included only through its VectorDummy
      // entry, so each vector group contributes one register.
      foreach (CLMachineHandler.HandlerMeasurement handlerMeas in state.Measurements)
      {
        CLAdaptedMeasurement meas = handlerMeas.Measurement as CLAdaptedMeasurement;
        if (meas != null && meas.MeasurementType != EAdaptedMeasurementType.gsProcessDevice &&
            meas.MeasurementType != EAdaptedMeasurementType.rpm &&
            meas.MeasurementType != EAdaptedMeasurementType.os &&
            meas.MeasurementKind != EMeasurementKind.mkSensor && (meas.MeasurementKind != EMeasurementKind.mkComplex || handlerMeas.MeasurementType == CLMachineHandler.HandlerMeasurement.MeasType.VectorDummy))
        {
          CLAdaptedMeasurementHandler handler = new CLAdaptedMeasurementHandler(meas);
          handler.OutputRegisterTable(stream);
        }
      }
    }

    /// <summary>Writes adapted measurement to register table of CMM file.</summary>
    public void OutputRegisterTable(CLCMMConfig stream)
    {
      int id;
      // Uses the same id rule as the input block: the owning state's id for complex measurements,
      // the measurement's own id otherwise. That one id is used as both BlockID and RegisterID.
      if (Measurement.MeasurementKind == EMeasurementKind.mkComplex)
        id = stream.FindIdOfObject(Measurement.Owner as CLElementBase);
      else
        id = stream.FindIdOfObject(Measurement);
      stream.AddTag("IDItem", "BlockID", id.ToString(), "RegisterID", id.ToString());
    }

    /// <summary>Writes machine application block to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="state"></param>
    public static void OutputMachineApplication(CLCMMConfig stream, CLMachineHandler.HandlerMachineState state)
    {
      // A null state, or one with no measurements, writes nothing, not even an empty
      // MachineApplication.
      if (state == null || state.Measurements.Count == 0)
        return;
      int id = stream.FindIdOfObject(null);
      Hashtable attrs = new Hashtable(2);
      attrs.Add("ID", id.ToString());
      attrs.Add("MachineState", state.ID);
      stream.StartTag("MachineApplication", attrs);

      // The first measurement must be an adapted measurement owned by a CLMachineState whose owner
      // is a channel. The alias is built from it alone, e.g. node Pump, state id 2 and state name
      // Run give Machine'Pump' State 2 (Run).
      CLAdaptedMeasurement meas = state.Measurements[0].Measurement as CLAdaptedMeasurement;
      CLMachineState mState = meas.Owner as CLMachineState;
      stream.AddTag("Alias", String.Format("Machine'{0}' State {1} ({2})", (mState.Owner as CLChannel).Machine.NodeName, state.ID, mState.NodeName));

      // The Sequencer is written inside MachineApplication, before the list of processing
      // sequences.
      OutputSequencer(stream, state);

      stream.StartTag("ProcessingSequenceList");

      // Works in two passes. All non-profile sequences come first and profile sequences after
      // them, so profile monitors, which read the output registers of a source and a reference
      // measurement, follow those sequences.
      foreach (CLMachineHandler.HandlerMeasurement handlerMeas in state.Measurements)
      {
        meas = handlerMeas.Measurement as CLAdaptedMeasurement;
        if(meas != null && meas.MeasurementKind != EMeasurementKind.mkProfile)
        {
          CLAdaptedMeasurementHandler handler = new CLAdaptedMeasurementHandler(meas);

          // The VectorDummy entry of a complex measurement produces the vector splitter for its
          // whole state. Other complex entries get an ordinary scalar sequence.
          if (meas.MeasurementKind == EMeasurementKind.mkComplex && handlerMeas.MeasurementType == CLMachineHandler.HandlerMeasurement.MeasType.VectorDummy)
            handler.OutputVectorSplitter(stream);
          else
            handler.OutputProcessingSequence(stream);
        }
      }
      foreach (CLMachineHandler.HandlerMeasurement handlerMeas in state.Measurements)
      {
        meas = handlerMeas.Measurement as CLAdaptedMeasurement;
        if (meas != null && meas.MeasurementKind == EMeasurementKind.mkProfile)
        {
          CLAdaptedMeasurementHandler handler = new CLAdaptedMeasurementHandler(meas);
          handler.OutputProcessingSequence(stream);
        }
      }
      // Closes ProcessingSequenceList, then MachineApplication.
      stream.EndTag();
      stream.EndTag();
    }

    /// <summary>Determines the Measurement kind and starts output processing sequence to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputProcessingSequence(CLCMMConfig stream)
    {
      // Each processing sequence gets an id from FindIdOfObject(null) and the same alias text as
      // the measurement's input block.
      stream.StartTag("ProcessingSequence", "ID", stream.FindIdOfObject(null).ToString());
      stream.AddTag("Alias", String.Format("Measurement '{0}\\{1}'", Measurement.Channel.Machine.NodeName, Measurement.FullName));

      // Float and complex kinds share the scalar chain. Sensor kinds become virtual sequences that
      // read from a pole-wheel primary measurement.
      switch (Measurement.MeasurementKind)
      {
        case EMeasurementKind.mkFloat:
          OutputScalarSequence(stream);
          break;
        case EMeasurementKind.mkComplex:
          OutputScalarSequence(stream);
          break;
        case EMeasurementKind.mkSensor:
          OutputVirtualSequence(stream);
          break;
        case EMeasurementKind.mkProfile:
          OutputProfileSequence(stream);
          break;
        case EMeasurementKind.mkArray:
          OutputArraySequence(stream);
          break;
        case EMeasurementKind.mkSegment:
          OutputSegmentSequence(stream);
          break;
        case EMeasurementKind.mkCalculated:
          // Calculated kinds are split by type: process values get the formula chain and rpm gets
          // the air-gap calculation chain. Any other calculated type leaves the sequence with only
          // its Alias.
          if (Measurement.MeasurementType == EAdaptedMeasurementType.gsProcessDevice)
            OutputCalculatedScalarSequence(stream);
          else if (Measurement.MeasurementType == EAdaptedMeasurementType.rpm)
            OutputCalculatedMeasurementSequence(stream);
          break;
        default:
          // Kinds not handled above get an empty ProcessBlockList.
          stream.AddTag("ProcessBlockList");
          break;
      }
      stream.EndTag();
    }

    /// <summary>Determines measurement request and adds tags to CMM sequencer to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="state"></param>
    public static void OutputSequencer(CLCMMConfig stream, CLMachineHandler.HandlerMachineState state)
    {
      // Sequencer and Requests are opened only at the first request. A state with no array, float
      // or segment measurement, and no VectorDummy complex entry, therefore writes no Sequencer
      // element.
      bool begun = false;
      foreach (CLMachineHandler.HandlerMeasurement handlerMeas in state.Measurements)
      {
        CLAdaptedMeasurement meas = handlerMeas.Measurement as CLAdaptedMeasurement;
        if (meas != null)
        {
          if (meas.MeasurementKind == EMeasurementKind.mkArray || meas.MeasurementKind == EMeasurementKind.mkFloat || meas.MeasurementKind == EMeasurementKind.mkComplex || meas.MeasurementKind == EMeasurementKind.mkSegment)
          {
            if (meas.MeasurementKind != EMeasurementKind.mkComplex || handlerMeas.MeasurementType == CLMachineHandler.HandlerMeasurement.MeasType.VectorDummy)
            {
              if (!begun)
              {
                stream.StartTag("Sequencer");
                stream.StartTag("Requests");
                begun = true;
              }
              // Request ids follow the input-block id rule, so each Request names the
              // SampleInputBlock written for that measurement.
              int id = 0;
              if (meas.MeasurementKind == EMeasurementKind.mkComplex)
                id = stream.FindIdOfObject(meas.Owner as CLElementBase);
              else
                id = stream.FindIdOfObject(meas);

              var attributes = new Hashtable(2);
              attributes.Add("InputBlockID", id.ToString());

              // TimerInterval is added only when the computed interval is positive. A zero or
              // missing logging interval leaves the request without a timer.
              var loggingInterval = GetSmallerLoggingInterval(meas);
              if (loggingInterval > 0)
              {
                attributes.Add("TimerInterval",
                  CLNumberFormatter.ToCMMString(loggingInterval));
              }

              // A comment with the measurement's path is written just before each Request as a
              // label.
              stream.AddComment(String.Format("Measurement '{0}\\{1}'", meas.Channel.Machine.NodeName, meas.FullName));
              stream.AddTag("Request", attributes);
            }
          }
        }
      }
      if (begun)
      {
        stream.EndTag();
        stream.EndTag();
      }
    }

    /// <summary>Outputs the necessary parameters to convert floating vector measurement to real values to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputVectorSplitter(CLCMMConfig stream)
    {
      // Harmonic numbers start at 0, and a value of 0 leaves the matching tag out.
      int xharmonic = 0;
      int xharmonicphase = 0;
      int yharmonic = 0;
      int yharmonicphase = 0;
      CLLookupParameter ro = null;
      CLMachineState state = Measurement.Owner as CLMachineState;
      stream.StartTag("ProcessingSequence", "ID", stream.FindIdOfObject(null).ToString());
      // The alias names the state owner and the state index, with an asterisk, e.g. owner Ch1 and
      // index 0 give Harmonics 'Ch1\0\*'.
      stream.AddTag("Alias", String.Format("Harmonics '{0}\\{1}\\*'", (state.Owner as CLElementBase).NodeName, state.Index));
      // The splitter's only input is the state's register, the same id the complex measurements of
      // this state use for their shared input block.
      int stateId = stream.FindIdOfObject(state);
      stream.StartTag("ProcessBlockList");
      stream.StartTag("VectorSplitter");
      stream.StartTag("Inputs");
      stream.AddTag("Port", "RegisterID", stateId.ToString());
      stream.EndTag();
      stream.StartTag("Outputs");
      // Writes one VectorPort for each complex measurement of the state. VECres supplies
      // ResidualOrders. VECx and VECXphase supply HarmonicN, VECy and VECyphase supply HarmonicM;
      // if several measurements have the same type, the last one's value wins.
      foreach (Object element in state.ElementList)
      {
        // Reference is reset for each element and set only for measurements flagged Trigger, from
        // the contents of their ProfileReference.
        double reference = 0;
        CLAdaptedMeasurement meas = element as CLAdaptedMeasurement;
        if (meas != null)
        {
          if(meas.MeasurementType == EAdaptedMeasurementType.VECres)
            ro = meas.ParameterList[EMeasurementParameterNames.ResidualOrder] as CLLookupParameter;

          if(meas.MeasurementKind == EMeasurementKind.mkComplex)
          { 
            if (meas.MeasurementType == EAdaptedMeasurementType.VECx)
            {
              xharmonic = System.Convert.ToInt32(meas.ParameterList.Contents(EMeasurementParameterNames.HarmonicN));
            }
            if (meas.MeasurementType == EAdaptedMeasurementType.VECXphase)
            {
              xharmonicphase = System.Convert.ToInt32(meas.ParameterList.Contents(EMeasurementParameterNames.HarmonicN));
            }
            if (meas.MeasurementType == EAdaptedMeasurementType.VECy)
            {
              yharmonic = System.Convert.ToInt32(meas.ParameterList.Contents(EMeasurementParameterNames.HarmonicM));
            }
            if (meas.MeasurementType == EAdaptedMeasurementType.VECyphase)
            {
              yharmonicphase = System.Convert.ToInt32(meas.ParameterList.Contents(EMeasurementParameterNames.HarmonicM));
            }
            if (meas.MeasurementFlags(EMeasurementFlags.Trigger))
            {
              reference = System.Convert.ToDouble(meas.ParameterList.Contents(EMeasurementParameterNames.ProfileReference));
            }

            new CLAdaptedMeasurementHandler(meas);
            // stateId is reused here to hold the measurement's own id for the port's RegisterID.
            stateId = stream.FindIdOfObject(meas);
            Hashtable attrs = new Hashtable(3);
            // The Measurement attribute takes its text from the enum value's text attribute
            // through CLEnumTextAttribute.
            attrs.Add("Measurement", XmlTransmitter.CLEnumTextAttribute.GetText(meas.MeasurementType));
            attrs.Add("RegisterID", stateId.ToString());
            attrs.Add("Reference", reference.ToString());
            stream.AddTag("VectorPort", attrs);
          }
        }
      }
      // Closes Outputs. The harmonic and residual settings that follow are children of
      // VectorSplitter.
      stream.EndTag();
      if (xharmonic > 0)
        stream.AddTag("XHarmonic", xharmonic.ToString());
      if (xharmonicphase > 0)
        stream.AddTag("XHarmonicPhase", xharmonicphase.ToString());
      if (yharmonic > 0)
        stream.AddTag("YHarmonic", yharmonic.ToString());
      if (yharmonicphase > 0)
        stream.AddTag("YHarmonicPhase", yharmonicphase.ToString());
      if (ro != null)
        stream.AddTag("ResidualOrders", ro.LookupId);
      // Closes VectorSplitter, ProcessBlockList and ProcessingSequence, in that order.
      stream.EndTag();
      stream.EndTag();
      stream.EndTag();
    }

    /// <summary>Outputs anything scalar measurement sequence to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputScalarSequence(CLCMMConfig stream)
    {
      // The scalar chain runs input block id, scaling, optional speed trigger, scalar monitor,
      // value output. Each call takes the previous id and returns the next, so reordering these
      // calls rewires the registers.
      stream.StartTag("ProcessBlockList");

      int estimationId = stream.FindIdOfObject(Measurement);
      // Gated DC samplers use their own scaling block; all other types use the general one.
      if (Measurement.MeasurementType == EAdaptedMeasurementType.wSamplerDevice)
        estimationId = Output_gdc_ScalingBlock(stream, Measurement, estimationId);
      else
        estimationId = OutputScalingBlock(stream, Measurement, estimationId);
      // The speed trigger is inserted only for wRpmDevice with VibrationLimitSpeedDelay on, the
      // same condition under which GetSmallerLoggingInterval shortens the request timer.
      if (Measurement.MeasurementType == EAdaptedMeasurementType.wRpmDevice)
      {
        CLParameterBase par = Measurement.ParameterList[EAdaptedMeasurementParameterNames.VibrationLimitSpeedDelay];
        if (par != null && par.B)
        {
          estimationId = OutputSpeedTrigger(stream, estimationId);
        }
      }
      estimationId = OutputScalarMonitor(stream, estimationId);

      OutputValueOutputBlock(stream, estimationId);
      stream.EndTag();
    }

    /// <summary>Determines the calculated measurement sequence to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputCalculatedScalarSequence(CLCMMConfig stream)
    {
      // The calculated process-value chain runs formula block, optional amplitude trigger, scalar
      // monitor, value output.
      stream.StartTag("ProcessBlockList");

      // The chain starts from the measurement's own id. OutputFormulaBlock returns it unchanged
      // when there is no formula parameter.
      int id = stream.FindIdOfObject(Measurement);
      id = OutputFormulaBlock(stream, id);

      // Here the VibrationLimitSpeedDelay switch adds an amplitude trigger instead of a speed
      // trigger.
      CLParameterBase par = Measurement.ParameterList[EAdaptedMeasurementParameterNames.VibrationLimitSpeedDelay];
      if (par != null && par.B)
      {
        id = OutputAmplitudeTrigger(stream, id);
      }

      id = OutputScalarMonitor(stream, id);
      OutputValueOutputBlock(stream, id);
      stream.EndTag();
    }

    /// <summary>Determines calcualted measurement sequence for air-gap to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputCalculatedMeasurementSequence(CLCMMConfig stream)
    {
      stream.StartTag("ProcessBlockList");

      // -1 is passed on when the state has no segment measurement. Otherwise the output register
      // of the first segment measurement feeds the calculation.
      int id = -1;
      CLAdaptedMeasurement airGap = FindAirGapMeasurement(Measurement);
      if (airGap != null)
      {
        id = stream.FindIdOfObject(airGap.ParameterList[EMeasurementParameterNames.OutputRegister]);
      }
      id = OutputCalculationBlock(stream, id);
      id = OutputScalarMonitor(stream, id);
      OutputValueOutputBlock(stream, id);
      stream.EndTag();
    }

    /// <summary>Outputs the preset measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    private int OutputFormulaBlock(CLCMMConfig stream, int id)
    {
      // If the measurement has no formula parameter, nothing is written and the incoming id is
      // returned unchanged.
      CLFormulaParameter par = Measurement.ParameterList[EAdaptedMeasurementParameterNames.Expression] as CLFormulaParameter;
      if (par != null)
      {
        stream.StartTag("FormulaBlock");

        if (par.Expression.Count != 0)
        {
          // The Hashtable records targets that are already written, so an input used several times
          // in the expression gets only one FormulaPort.
          Hashtable channel = new Hashtable();

          stream.StartTag("Inputs");
          foreach (CLFormulaToken token in par.Expression.TokenList)
          {
            if (token.TokenType == EFormulaToken.INPUT || token.TokenType == EFormulaToken.PATH)
            {
              CLElementBase target = token.FindTarget();
              if (target != null)
              {
                if (!channel.Contains(target))
                {
                  channel.Add(target, true);
                  // The alias is VAR followed by the target's element id, e.g. VAR17, while the
                  // port's RegisterID is the id of the target's OutputRegister parameter. The
                  // formula text below uses these aliases.
                  int index = stream.FindIdOfObject(target);
                  int outputRegId = stream.FindIdOfObject(target.ParameterList[EMeasurementParameterNames.OutputRegister]);
                  stream.AddTag("FormulaPort", "RegisterID", outputRegId.ToString(), "Alias", "VAR" + index.ToString());
                }
              }
              else
              {
                // An unresolved input is reported but gets no port; the formula text writes VAR0
                // in its place.
                stream.AddError(String.Format("Found no Measurement for '{0}' in '{1}'", token, par.Expression));
              }
            }
          }
          stream.EndTag();
        }
        else
          stream.AddTag("Inputs");

        // This id is the formula's result register; it is returned and feeds the next block.
        id = stream.FindIdOfObject(null);
        stream.StartTag("Outputs");
        stream.AddTag("Port", "RegisterID", id.ToString());
        stream.EndTag();

        if (par.Expression.Count != 0)
        {
          string formula = string.Empty;
          // Builds the formula text token by token, each followed by a space, and trims the result
          // at the end. Constants lose their first character, inputs become VAR plus the target's
          // id, and all other tokens use their ToString text.
          foreach (CLFormulaToken token in par.Expression.TokenList)
          {
            if (token.TokenType == EFormulaToken.CONST)
            {
              formula += token.TokenString.Substring(1) + " ";
            }
            else if (token.TokenType == EFormulaToken.INPUT || token.TokenType == EFormulaToken.PATH)
            {
              CLElementBase target = token.FindTarget();
              if (target != null)
              {
                formula += "VAR" + stream.FindIdOfObject(target) + " ";
              }
              else
              {
                formula += "VAR0 ";
              }
            }
            else
              formula += token + " ";
          }
          formula = formula.Trim();
          stream.AddTag("Formula", formula);
        }
        else
        {
          // An empty expression records an error and still writes an empty Formula element.
          stream.AddError("Formula undefined or empty");
          stream.AddTag("Formula");
        }

        stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AbsoluteUpperLimit, "RangeHigh", 1.0, true, "0.0");
        stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.AbsoluteLowerLimit, "RangeLow", 1.0, true, "0.0");

        stream.EndTag();
      }
      return id;
    }

    /// <summary>Outputs the calculation measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    private int OutputCalculationBlock(CLCMMConfig stream, int id)
    {
      // OutputBoilerplate opens the CalculationBlock element and returns the output id. The EndTag
      // below closes the block after the Calculation parameter.
      id = OutputBoilerplate(stream, id, "CalculationBlock");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.Calculation, "Calculation");
      stream.EndTag();

      return id;
    }

    /// <summary>Outputs the preset amplitude trigger measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    private int OutputAmplitudeTrigger(CLCMMConfig stream, int id)
    {
      // Opens DeltaTrigger with AmplitudeTrigger as second name; the matching EndTag is the final
      // one in this method.
      id = OutputBoilerplate(stream, id, "DeltaTrigger", "AmplitudeTrigger");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LowerLimit, "LowerLimit", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.DeltaLimit, "DeltaLimit", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.TriggerDeadtime, "TriggerDeadtime", 1000, 1);

      stream.StartTag("TriggeredMeasurements");
      // Lists every measurement on the same machine that names this measurement in
      // Reference_Amplitude_Trigger. Without a channel or machine, TriggeredMeasurements stays
      // empty.
      CLMachine machine = Measurement.Channel?.Machine;
      if (machine != null)
      {
        foreach (CLChannel channel in machine.ElementList)
        {
          if (channel != null)
          {
            foreach (CLMachineState state in channel.MachineStateList)
            {
              if (state != null)
              {
                // found is reset for each machine state, so the complex measurements of one state
                // add their shared state id only once. Each non-complex match adds its own id.
                bool found = false;
                foreach (CLAdaptedMeasurement meas in state.ElementList)
                {
                  if (meas != null)
                  {
                    CLReferenceParameter par = meas.ParameterList[EAdaptedMeasurementParameterNames.Reference_Amplitude_Trigger] as CLReferenceParameter;
                    if (par != null && par.Reference == Measurement)
                    {
                      if (meas.MeasurementKind == EMeasurementKind.mkComplex)
                      {
                        if (!found)
                        {
                          stream.AddTag("InputBlock", "ID", stream.FindIdOfObject(meas.Owner as CLElementBase).ToString());
                          found = true;
                        }
                      }
                      else
                      {
                        stream.AddTag("InputBlock", "ID", stream.FindIdOfObject(meas).ToString());
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Closes TriggeredMeasurements, then the DeltaTrigger that OutputBoilerplate opened.
      stream.EndTag();

      stream.EndTag();

      return id;
    }

    /// <summary>Outputs the preset speed trigger measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    private int OutputSpeedTrigger(CLCMMConfig stream, int id)
    {
      // Has the same structure as OutputAmplitudeTrigger, with these differences: limits come from
      // LowerLimitDelta and SpeedDeltaLimit, the delay time is written as ProbingInterval,
      // LoggingInterval is added, and matches use Reference_Speed_Trigger.
      id = OutputBoilerplate(stream, id, "DeltaTrigger", "SpeedTrigger");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LowerLimitDelta, "LowerLimit", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.SpeedDeltaLimit, "DeltaLimit", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.VibrationLimitSpeedDelayTime, "ProbingInterval", 1000, 1);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.LoggingInterval, "LoggingInterval", 1000, 1);

      stream.StartTag("TriggeredMeasurements");
      CLMachine machine = Measurement.Channel?.Machine;
      if (machine != null)
      {
        foreach (CLChannel channel in machine.ElementList)
        {
          if (channel != null)
          {
            foreach (CLMachineState state in channel.MachineStateList)
            {
              if (state != null)
              {
                bool found = false;
                foreach (CLAdaptedMeasurement meas in state.ElementList)
                {
                  if (meas != null)
                  {
                    CLReferenceParameter par = meas.ParameterList[EAdaptedMeasurementParameterNames.Reference_Speed_Trigger] as CLReferenceParameter;
                    if (par != null && par.Reference == Measurement)
                    {
                      if (meas.MeasurementKind == EMeasurementKind.mkComplex)
                      {
                        if (!found)
                        {
                          stream.AddTag("InputBlock", "ID", stream.FindIdOfObject(meas.Owner as CLElementBase).ToString());
                          found = true;
                        }
                      }
                      else
                      {
                        stream.AddTag("InputBlock", "ID", stream.FindIdOfObject(meas).ToString());
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      stream.EndTag();

      stream.EndTag();

      return id;
    }

    /// <summary>Outputs the scalar monitor to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="sourceId"></param>
    private int OutputScalarMonitor(CLCMMConfig stream, int sourceId)
    {
      // estimationId starts as the id of the OutputRegister parameter and destinationId as 0.
      // OutputMonitorBoilerplate receives both by reference and opens ScalarMonitor. The
      // estimation id is returned for the next block, and destinationId is the target of the alarm
      // output.
      int estimationId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.OutputRegister]);
      int destinationId = 0;
      OutputMonitorBoilerplate(stream, sourceId, "ScalarMonitor", ref estimationId, ref destinationId);
      stream.AddParameter(Measurement, EMeasurementParameterNames.Deadband_Absolute, "DeadbandAbsolute", 1.0);
      // The AlarmLimit element and the alarm output block appear only when at least one scalar
      // limit is both enabled and set.
      Boolean hasAlarmLimits = OutputScalarLimit(stream, "AlarmLimit");
      stream.EndTag();
      // The alarm output block is written after the monitor is closed, as its sibling.
      if (hasAlarmLimits)
      {
        OutputAlarmOutputBlock(stream, destinationId);
      }
      return estimationId;
    }

    /// <summary>Outputs the scalar alarm limits to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="name"></param>
    private Boolean OutputScalarLimit(CLCMMConfig stream, String name)
    {
      // Each limit is INVALID_VALUE unless its enable switch is on and it has a value. Only limits
      // other than INVALID_VALUE become attributes, formatted to five significant digits, e.g.
      // only danger high at 12.3456 gives DH 12.346.
      double ah = ComputeLimit(Measurement, EMeasurementParameterNames.Alert_High_Enable, EMeasurementParameterNames.Alert_High_Limit);
      double dh = ComputeLimit(Measurement, EMeasurementParameterNames.Danger_High_Enable, EMeasurementParameterNames.Danger_High_Limit);
      double al = ComputeLimit(Measurement, EMeasurementParameterNames.Alert_Low_Enable, EMeasurementParameterNames.Alert_Low_Limit);
      double dl = ComputeLimit(Measurement, EMeasurementParameterNames.Danger_Low_Enable, EMeasurementParameterNames.Danger_Low_Limit);
      if (ah != INVALID_VALUE || dh != INVALID_VALUE || al != INVALID_VALUE || dl != INVALID_VALUE)
      {
        Hashtable attrs = new Hashtable();
        if (dl != INVALID_VALUE)
          attrs.Add("DL", dl.ToString(AlarmValueFormat, stream.ConfigFormat));
        if (al != INVALID_VALUE)
          attrs.Add("AL", al.ToString(AlarmValueFormat, stream.ConfigFormat));
        if (ah != INVALID_VALUE)
          attrs.Add("AH", ah.ToString(AlarmValueFormat, stream.ConfigFormat));
        if (dh != INVALID_VALUE)
          attrs.Add("DH", dh.ToString(AlarmValueFormat, stream.ConfigFormat));
        stream.AddTag(name, attrs);
        return true;
      }
      return false;
    }

    /// <summary>Evaluates the limits vaues for outputing scalar limit values to the CMM file.</summary>
    /// <param name="measurement">The channel measurement</param>
    /// <param name="enable">The measurement parameter name of limit enable value.</param>
    /// <param name="limit">The measurement parameter name of limit value.</param>
    /// <returns>Returns   enable ? limit : INVALID;</returns>
    private double ComputeLimit(CLAdaptedMeasurement measurement, Enum enable, Enum limit)
    {
      // A null enable key means the limit has no switch, so only its value is checked. Otherwise
      // the enable must be a lookup parameter whose B is true.
      if (enable != null)
      {
        CLLookupParameter enablePar = measurement.ParameterList[enable] as CLLookupParameter;
        if (enablePar == null || ! enablePar.B)
        {
          return INVALID_VALUE;
        }
      }

      CLPhysicalParameter limitPar = measurement.ParameterList[limit] as CLPhysicalParameter;
      // A limit with empty text counts as unset, whatever number D holds.
      if (limitPar == null || limitPar.S.Length == 0)
      {
        return INVALID_VALUE;
      }

      return limitPar.D;
    }

    /// <summary>Outputs the measurement dimension to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="module"></param>
    private void OutputDimension(CLCMMConfig stream, CLModule module)
    {
      // MeasurementDimension is always written, and is empty when no unit is found or its Dim is
      // empty. Only a missing unit is reported as an error.
      UnitEntry unit = FindUnitEntry(Measurement);
      if (unit == null)
      {
        stream.AddError("No Unit Parameter for SampleInputBlock found");
        stream.AddTag("MeasurementDimension");
      }
      else
      {
        if (unit.Dim.Length != 0)
          stream.AddTag("MeasurementDimension", unit.Dim);
        else
          stream.AddTag("MeasurementDimension");
      }
    }

    /// <summary>Outputs the smallest measurement time to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputMeasTime(CLCMMConfig stream)
    {
      // The averaging time is rounded up to a whole number, e.g. 2.1 becomes 3 and 4.0 stays 4.
      // The AverageingTime parameter must exist, because D is read from it without a null check.
      int averagingTime = (int)System.Math.Ceiling(Measurement.ParameterList[EMeasurementParameterNames.AverageingTime].D);
      stream.AddTag("AveragingTime", averagingTime.ToString());
    }

    /// <summary>Outputs the virtual measurement sequence to CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputVirtualSequence(CLCMMConfig stream)
    {
      stream.StartTag("ProcessBlockList");
      // Virtual sequences read from the first pole-wheel primary measurement on the same channel.
      // The names of the enable parameters depend on the owning state's position, e.g. Index 0
      // gives MS1_AH_Enable and MS1_DH_Enable.
      CLPrimaryMeasurement primary = FindSourceMeasurement(Measurement);
      int index = (Measurement.Owner as CLElementBase).Index + 1;
      CLParameterBase par = null;
      int primaryStateId = 0;
      int alertEnableId = 0;
      int dangerEnableId = 0;

      if (primary != null)
      {
        primaryStateId = stream.FindIdOfObject(primary);

        par = primary.ParameterList["MS" + index + "_AH_Enable"];
        if (par == null)
        {
          // -1 marks a missing per-state alert enable and leads to an error below. When the
          // parameter exists, the id of the primary's MonitorFlags parameter is used; if
          // MonitorFlags is absent, the id stays 0 and no warning converter is written.
          alertEnableId = -1;
        }
        else
        {
          par = primary.ParameterList[EMeasurementParameterNames.MonitorFlags];
          if (par != null)
          {
            alertEnableId = stream.FindIdOfObject(par);
          }
        }

        par = primary.ParameterList["MS" + index + "_DH_Enable"];
        if (par == null)
        {
          dangerEnableId = -1;
        }
        else
        {
          // The danger id follows the same rules, using the AlarmDangerHighEnable parameter.
          par = primary.ParameterList[EMeasurementParameterNames.AlarmDangerHighEnable];
          if (par != null)
          {
            dangerEnableId = stream.FindIdOfObject(par);
          }
        }
      }

      // An id of 0 means no pole-wheel primary was found. The ProcessBlockList is still closed
      // before returning.
      if (primaryStateId == 0)
      {
        stream.AddError("No Primary Measurement found for Virtual Adapted Measurement");
        stream.EndTag();
        return;
      }

      if (alertEnableId < 0 || dangerEnableId < 0)
      {
        if (alertEnableId < 0)
        {
          stream.AddError("No Alert Enable Parameter in Primary Measurement");
        }
        if (dangerEnableId < 0)
        {
          stream.AddError("No Danger Enable Parameter in Primary Measurement");
        }
        stream.EndTag();
        return;
      }

      // The first value output copies the primary's value. Each alarm converter is followed at
      // once by its own value output block.
      int estimationId = primaryStateId;
      OutputValueOutputBlock(stream, estimationId);
      if (alertEnableId > 0)
      {
        estimationId = OutputAlarmConverter(stream, EAlarmType.Warning, alertEnableId);
        OutputValueOutputBlock(stream, estimationId);
      }
      if (dangerEnableId > 0)
      {
        estimationId = OutputAlarmConverter(stream, EAlarmType.Danger, dangerEnableId);
        OutputValueOutputBlock(stream, estimationId);
      }
      stream.EndTag();
    }

    /// <summary>Outputs the array measurement sequence to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputArraySequence(CLCMMConfig stream)
    {
      stream.StartTag("ProcessBlockList");
      // The ArrayAggregator reads the array input block and the trigger's output register. Its new
      // output register is the start of the rest of the chain.
      int ArrayId = stream.FindIdOfObject(Measurement);
      stream.StartTag("ArrayAggregator");
      stream.StartTag("Inputs");
      stream.AddTag("Port", "RegisterID", ArrayId.ToString());
      // The trigger is the measurement named by Reference_Speed_Trigger. Failing that, it is the
      // last Triggerwert primary on the trigger channel, because the loop keeps overwriting. With
      // neither, the aggregator has only one input port.
      CLMeasurement trigger = (Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Speed_Trigger]
                              as CLReferenceParameter)?.Reference as CLMeasurement;
      if (trigger == null)
      {
        CLChannel channel =
          (Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Trigger_Channel]
            as CLReferenceParameter)?.Reference as CLChannel;
        if (channel != null)
        {
          foreach (CLElementBase prim in channel.ElementList)
          {
            if (prim is CLPrimaryMeasurement && (prim as CLPrimaryMeasurement).MeasurementType == EPrimaryMeasurementType.Triggerwert)
            {
              trigger = prim as CLPrimaryMeasurement;
            }
          }
        }
      }
      if(trigger != null)
        stream.AddTag("Port", "RegisterID", stream.FindIdOfObject(trigger.ParameterList[EMeasurementParameterNames.OutputRegister]).ToString());
      stream.EndTag();
      ArrayId = stream.FindIdOfObject(null);
      stream.StartTag("Outputs");
      stream.AddTag("Port", "RegisterID", ArrayId.ToString());
      stream.EndTag();
      stream.EndTag();

      // Triggered-average arrays use their own scaling block; all other types use the general one.
      if (Measurement.MeasurementType == EAdaptedMeasurementType.rmTriggeredAverageDevice)
        ArrayId = Output_dut_ScalingBlock(stream, Measurement, ArrayId);
      else
        ArrayId = OutputScalingBlock(stream, Measurement, ArrayId);

      ArrayId = OutputArrayMonitor(stream, ArrayId);
      OutputValueOutputBlock(stream, ArrayId);
      stream.EndTag();
    }

    /// <summary>Outputs the segment measurement sequence to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputSegmentSequence(CLCMMConfig stream)
    {
      stream.StartTag("ProcessBlockList");
      // The segment chain runs SegParamProvider and SegAggregator, seg scaling, segment monitor,
      // value output.
      int id = stream.FindIdOfObject(Measurement);
      id = OutputSegAggregator(stream, id);
      id = Output_seg_ScalingBlock(stream, Measurement, id);
      id = OutputSegmentMonitor(stream, id);
      OutputValueOutputBlock(stream, id);
      stream.EndTag();
    }

    /// <summary>Outputs the profile measurement sequence to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    public void OutputProfileSequence(CLCMMConfig stream)
    {
      // Both the source measurement and the profile reference must be set, because their reference
      // parameters are cast and dereferenced directly. Their OutputRegister ids feed the profile
      // monitor.
      CLElementBase meas = (Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Source_Measurement] as CLReferenceParameter).Reference;
      int measId = stream.FindIdOfObject(meas.ParameterList[EMeasurementParameterNames.OutputRegister]);
      stream.StartTag("ProcessBlockList");
      // The common length of the alarm-limit arrays. A result of 0 or -1 makes the profile monitor
      // skip alarm limits.
      int length = CountAlarmLimits(Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);

      CLElementBase reference = (Measurement.ParameterList[EMeasurementParameterNames.ProfileReference] as CLReferenceParameter).Reference;
      int refId = stream.FindIdOfObject(reference.ParameterList[EMeasurementParameterNames.OutputRegister]);

      measId = OutputProfileMonitor(stream, measId, refId, length);
      OutputValueOutputBlock(stream, measId);
      stream.EndTag();
    }

    internal int CountAlarmLimits(CLAdaptedMeasurement.AlarmLimit ah, CLAdaptedMeasurement.AlarmLimit dh, CLAdaptedMeasurement.AlarmLimit dl, CLAdaptedMeasurement.AlarmLimit al)
    {
      // Returns the common non-zero length of the four limit arrays, ignoring null and empty ones.
      // For example, AH 10, DH null, DL empty and AL 10 give 10; AH 10 with AL 8 gives -1; all
      // empty gives 0.
      int length = 0;
      checkLimitArray(ah, ref length);
      if (length >= 0)
        checkLimitArray(dh, ref length);
      if (length >= 0)
        checkLimitArray(dl, ref length);
      if (length >= 0)
        checkLimitArray(al, ref length);
      return length;
    }

    private void checkLimitArray(CLAdaptedMeasurement.AlarmLimit array, ref int length)
    {
      // Once a mismatch has set length to -1, the remaining calls leave it at -1.
      if (length < 0)
        return;
      if(array != null && array.Limits != null)
      {
        // A mismatch exists only when both the length found so far and this array's length are
        // non-zero and they differ.
        if (length != 0 && array.Limits.Length != 0 && array.Limits.Length != length)
        {
          length = -1;
          return;
        }
        if (array.Limits.Length != 0)
          length = array.Limits.Length;
      }
    }

    /// <summary>Outputs the segment aggregator to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    private int OutputSegAggregator(CLCMMConfig stream, int id)
    {
      // The trigger is the last Triggerwert primary on the trigger channel. Unlike the array
      // sequence, there is no fallback to Reference_Speed_Trigger here.
      CLChannel channel = (Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_Trigger_Channel] as CLReferenceParameter)?.Reference as CLChannel;
      CLMeasurement trigger = null;
      if (channel != null)
      {
        foreach (CLElementBase prim in channel.ElementList)
        {
          if (prim is CLPrimaryMeasurement && (prim as CLPrimaryMeasurement).MeasurementType == EPrimaryMeasurementType.Triggerwert)
          {
            trigger = prim as CLPrimaryMeasurement;
          }
        }
      }
      int refId = 0; 
      // The pole reference is optional; without it refId stays 0 and the provider gets no input
      // port.
      CLPrimaryMeasurement pole = (Measurement.ParameterList[EAdaptedMeasurementParameterNames.Reference_PoleChannel] as CLReferenceParameter)?.Reference as CLPrimaryMeasurement;
      if (pole != null)
      {
        refId = stream.FindIdOfObject(pole.ParameterList[EMeasurementParameterNames.OutputRegister]);
      }
      // SegParamProvider writes a register that SegAggregator also reads, and it lists this
      // measurement's input block as its target.
      stream.StartTag("SegParamProvider");
      stream.StartTag("Inputs");
      if (refId > 0)
        stream.AddTag("Port", "RegisterID", refId.ToString());
      stream.EndTag();
      // refId now holds the provider's output register, which the aggregator reads below.
      refId = stream.FindIdOfObject(null);
      stream.StartTag("Outputs");
      stream.AddTag("Port", "RegisterID", refId.ToString());
      stream.EndTag();
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.RotationDirection, "NormalRotationDirection");
      stream.StartTag("TargetMeasurements");
      stream.AddTag("InputBlock", "ID", stream.FindIdOfObject(Measurement).ToString());
      stream.EndTag();
      stream.EndTag();

      stream.StartTag("SegAggregator");
      stream.StartTag("Inputs");
      // Aggregator inputs in order: the segment input block, the trigger's output register, then
      // the provider's output.
      stream.AddTag("Port", "RegisterID", id.ToString());
      if (trigger != null)
      {
        stream.AddTag("Port", "RegisterID", stream.FindIdOfObject(trigger.ParameterList[EMeasurementParameterNames.OutputRegister]).ToString());
      }
      else
        stream.AddError("No trigger measurement assigned.");
      if (refId > 0)
        stream.AddTag("Port", "RegisterID", refId.ToString());
      stream.EndTag();

      // The aggregator's output register is returned as the input of the next block.
      id = stream.FindIdOfObject(null);
      stream.StartTag("Outputs");
      stream.AddTag("Port", "RegisterID", id.ToString());
      stream.EndTag();
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.NumberOfPoles, "NumberOfPoles");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.FirstPoleAngle, "FirstPoleAngle");
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.PoleNumbering, "PoleNumbering");
      stream.EndTag();
      return id;
    }

    /// <summary>Outputs the array measurement monitor to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    internal int OutputArrayMonitor(CLCMMConfig stream, int id)
    {
      int length = CountAlarmLimits(Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);
      // valid is true only when all non-empty limit arrays agree on a length greater than zero.
      Boolean valid = length > 0;

      int estId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.OutputRegister]);
      int openId = 0;
      OutputMonitorBoilerplate(stream, id, "ArrayMonitor", ref estId, ref openId);
      
      stream.AddParameter(Measurement, EMeasurementParameterNames.Deadband_Absolute, "DeadbandAbsolute", 1.0, true, "0");
      stream.AddParameter(Measurement, EMeasurementParameterNames.Deadband_Relative, "DeadbandRelative", 1.0, true, "0");

      // The non-short-circuit | runs OutputAlarmLimits in every case, so an AlarmLimits element is
      // always written, and it is empty when the lengths do not agree.
      Boolean alarmLimits = valid | OutputAlarmLimits(stream, length, Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);
      
      stream.EndTag();
      if (alarmLimits)
      {
        // The alarm output goes to the open register that OutputMonitorBoilerplate set through
        // openId.
        OutputAlarmOutputBlock(stream, openId);
      }

      return estId;
    }

    /// <summary>Outputs the alarm limits for array measurement to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="length">Length of array to store alarm limits.</param>
    /// <param name="ah"></param>
    /// <param name="dh"></param>
    /// <param name="dl"></param>
    /// <param name="al"></param>
    /// <returns>Indicator of possible alarms.</returns>
    internal Boolean OutputAlarmLimits(CLCMMConfig stream, int length, CLAdaptedMeasurement.AlarmLimit ah,  CLAdaptedMeasurement.AlarmLimit dh, CLAdaptedMeasurement.AlarmLimit dl, CLAdaptedMeasurement.AlarmLimit al)
    {
      Boolean alarmLimits = false;
      stream.StartTag("AlarmLimits");

      // For a length of 0 or -1, the AlarmLimits element is written empty and false is returned.
      if (length > 0)
      {
        // Only arrays of exactly the common length contribute. Each index yields one AlarmLimit
        // entry with up to four attributes, e.g. length 3 with AH and DL set gives three entries,
        // each with AH and DL.
        Boolean valiAh = ah != null && ah.Limits != null && ah.Limits.Length == length;
        Boolean valiDh = dh != null && dh.Limits != null && dh.Limits.Length == length;
        Boolean valiDl = dl != null && dl.Limits != null && dl.Limits.Length == length;
        Boolean valiAl = al != null && al.Limits != null && al.Limits.Length == length;
        if (valiDh || valiAh || valiAl || valiDl)
        {
          Hashtable attrs = new Hashtable();
          for (int i = 0; i < length; i++)
          {
            // One Hashtable is cleared and reused for each entry.
            attrs.Clear();
            if (valiAh)
            {
              attrs.Add("AH", ah.Limits[i].ToString(AlarmValueFormat, stream.ConfigFormat));
            }
            if (valiDh)
            {
              attrs.Add("DH", dh.Limits[i].ToString(AlarmValueFormat, stream.ConfigFormat));
            }
            if (valiDl)
            {
              attrs.Add("DL", dl.Limits[i].ToString(AlarmValueFormat, stream.ConfigFormat));
            }
            if (valiAl)
            {
              attrs.Add("AL", al.Limits[i].ToString(AlarmValueFormat, stream.ConfigFormat));
            }
            stream.AddTag("AlarmLimit", attrs);
          }
          alarmLimits = true;
        }
      }

      stream.EndTag();
      return alarmLimits;
    }

    /// <summary>Outputs the segment measurement monitor to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="id"></param>
    internal int OutputSegmentMonitor(CLCMMConfig stream, int id)
    {
      int length = CountAlarmLimits(Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);
      Boolean valid = length > 0;
      
      int estId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.OutputRegister]);
      int openId = 0;
      OutputMonitorBoilerplate(stream, id, "SegMonitor", ref estId, ref openId);

      stream.AddParameter(Measurement, EMeasurementParameterNames.Deadband_Absolute, "DeadbandAbsolute", 1.0);

      // Segment monitors write both a ScalarLimit element from the single limits and an
      // AlarmLimits list. The | operators make all three parts run, so both elements are always
      // attempted.
      Boolean alarmLimits = valid | OutputScalarLimit(stream, "ScalarLimit") | OutputAlarmLimits(stream, length, Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);
      
      stream.EndTag();
      if (alarmLimits)
      {
        OutputAlarmOutputBlock(stream, openId);
      }

      return estId;
    }

    /// <summary>Outputs the trace measurement monitor to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="measId"></param>
    /// <param name="refId"></param>
    /// <param name="length"></param>
    internal int OutputProfileMonitor(CLCMMConfig stream, int measId, int refId, int length)
    {
      // The profile monitor reads the source register and then the reference register. It writes
      // two outputs: the measurement's own OutputRegister and an extra register used as the alarm
      // target.
      stream.StartTag("ProfileMonitor");
      stream.StartTag("Inputs");
      stream.AddTag("Port", "RegisterID", measId.ToString());
      stream.AddTag("Port", "RegisterID", refId.ToString());
      stream.EndTag();
      stream.StartTag("Outputs");
      int estId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.OutputRegister]);
      stream.AddTag("Port", "RegisterID", estId.ToString());
      int openId = stream.FindIdOfObject(null);
      stream.AddTag("Port", "RegisterID", openId.ToString());
      stream.EndTag();
      // The display limits are written as the monitor's lower and upper range.
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.DisplayLimitMin, "LowerRange", 1.0);
      stream.AddParameter(Measurement, EAdaptedMeasurementParameterNames.DisplayLimitMax, "UpperRange", 1.0);

      bool alarmLimits = false;
      // Alarm limits are written only for a positive common length. Otherwise no AlarmLimits
      // element appears at all, unlike in the array monitor.
      if (length > 0)
      {
        alarmLimits = OutputAlarmLimits(stream, length, Measurement.AhLimit, Measurement.DhLimit, Measurement.DlLimit, Measurement.AlLimit);
      }
      stream.EndTag();
      if (alarmLimits)
      {
        OutputAlarmOutputBlock(stream, openId);
      }
      return estId;
    }

    /// <summary>Outputs the value output block to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="destId"></param>
    public void OutputValueOutputBlock(CLCMMConfig stream, int destId)
    {
      // Passes this handler's Measurement to the overload that takes the measurement explicitly.
      OutputValueOutputBlock(stream, Measurement, destId);
    }

    /// <summary>Outputs the alarm output block to the CMM file.</summary>
    /// <param name="stream">The CMM file stream.</param>
    /// <param name="destId"></param>
    public void OutputAlarmOutputBlock(CLCMMConfig stream, int destId)
    {
      // Passes this handler's Measurement on, with destId as the register whose alarms are output.
      OutputAlarmOutputBlock(stream, Measurement, destId);
    }

    /// <summary>Tries to find a primary measurement pole wheel in the parent machine state.</summary>
    /// <param name="adapted">The measurement to search a primary measurement.</param>
    /// <returns>Returns the automatic pole wheel measurement or null if not found.</returns>
    protected CLPrimaryMeasurement FindSourceMeasurement(CLAdaptedMeasurement adapted)
    {
      // Searches the measurement's own channel, not the machine state, and returns the first
      // primary flagged PoleWheel.
      foreach (CLElementBase elem in adapted.Channel.ElementList)
      {
        if (elem is CLPrimaryMeasurement)
        {
          CLPrimaryMeasurement prim = elem as CLPrimaryMeasurement;
          if (prim.MeasurementFlags(EMeasurementFlags.PoleWheel))
          {
            return prim;
          }
        }
      }
      return null;
    }

    /// <summary>Tries to find a segment measurement of air gap device in the parent machine state.</summary>
    /// <param name="adapted">The measurement to search a segment measurement.</param>
    /// <returns>Returns a segment measurement of air gap device or null if not found.</returns>
    protected CLAdaptedMeasurement FindAirGapMeasurement(CLAdaptedMeasurement adapted)
    {
      // Returns the first segment-kind adapted measurement in the owning machine state. The owner
      // must be a CLMachineState.
      foreach (CLElementBase elem in (adapted.Owner as CLMachineState).ElementList)
      {
        if (elem is CLAdaptedMeasurement)
        {
          CLAdaptedMeasurement adp = elem as CLAdaptedMeasurement;
          if (adp.MeasurementKind == EMeasurementKind.mkSegment)
          {
            return adp;
          }
        }
      }
      return null;
    }

    /// <summary>Determines the Hydro demodulator channels.</summary>
    /// <param name="meas"></param>
    public static List<CLChannel> FindHydroChannels(CLAdaptedMeasurement meas)
    {
      // Returns null for a null measurement, and a list in every other case.
      if (meas == null)
        return null;
      var parameters = meas?.ConnectedParameters();
      var hydroChannels = new List<CLChannel>();
      // Each connected CLMachineReferenceParameter that has a reference adds it, cast to
      // CLChannel, in parameter order. A reference that is not a channel adds null, which
      // OutputSignalChannel reports as missing setup data. If parameters exist but none is such a
      // reference, the list is empty.
      if (parameters != null && parameters.Count > 0)
      {
        foreach (var cLParameterBase in parameters)
        {
          var reference = cLParameterBase as CLMachineReferenceParameter;
          if (reference?.Reference != null)
          {
            hydroChannels.Add(reference.Reference as CLChannel);
          }
        }
      }
      else
      {
        // With no connected parameters, the measurement's own channel is the only entry.
        hydroChannels.Add(meas.Channel);
      }
      return hydroChannels;
    }
  }
}
