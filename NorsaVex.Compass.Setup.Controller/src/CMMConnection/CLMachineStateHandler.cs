/*
 * Writes the parts of a CMM configuration that belong to one machine state into a CLCMMConfig
 * stream. The wrapped CLMachineState must be set, through the constructor or the property, before
 * any output method runs. Each output method walks the state's element list and uses only
 * CLAdaptedMeasurement entries that are active. Work for a single measurement goes to
 * CLAdaptedMeasurementHandler. OutputMachineStateApplication sets the tag order: the Sequencer
 * comes first, then a ProcessingSequenceList that holds the vector splitter followed by the
 * sequence of each measurement. Every StartTag is closed by a matching EndTag.
 */
using System;
using System.Collections;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    /// <summary>
    /// Adapter-Klasse für die Ausgabe der CMM Konfigurations-Datei für Objekte der Klasse
    /// <see cref="CLMachineState"/>
    /// </summary>
    public class CLMachineStateHandler
    {
        //  Protected member variables -----------------------------------------------
        protected CLMachineState _MachineState;
        //  Statische Attribute ------------------------------------------------------
        internal static readonly log4net.ILog TraceLogger = log4net.LogManager.GetLogger("CMMConfig");
        // --------------------------------------------------------------------------
        #region Construction and Destruction

        // --------------------------------------------------------------------------
        /// <summary>
        /// Konstruktion
        /// </summary>
        /// <param name="member">Datenobjekt</param>
        // --------------------------------------------------------------------------
        public CLMachineStateHandler(CLMachineState member)
        {
            // The data object is stored by reference, so later changes to the machine state show
            // up in the output.
            _MachineState = member;
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Konstruktion
        /// </summary>
        // --------------------------------------------------------------------------
        public CLMachineStateHandler()
        {
        }
        #endregion

        // --------------------------------------------------------------------------
        #region Properties

        // --------------------------------------------------------------------------
        /// <summary>
        /// Zugriff auf das Datenobjekt
        /// </summary>
        // --------------------------------------------------------------------------
        public CLMachineState MachineState
        {
            get { return _MachineState; }
            // The parameterless constructor leaves this null, so it must be assigned before any
            // output method that reads MachineState.ElementList.
            set { _MachineState = value; }
        }
        #endregion

        // --------------------------------------------------------------------------
        #region Outputting of CMM configuration file

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe der Registerliste 
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputRegisterTable(CLCMMConfig stream)
        {
            CLAdaptedMeasurement live_elem;
            bool vector_out;

            // Stays false until the first vector element has been written. After that, later
            // vector elements are skipped, because all vectors of a state share one register
            // entry.
            vector_out = false;
            foreach (CLMemberBase meas in MachineState.ElementList)
            {
                live_elem = meas as CLAdaptedMeasurement;
                // Inactive elements, user-defined parent and child measurements, and raw
                // measurements get no register entry of their own.
                if (live_elem != null && live_elem.Active == true
                    && live_elem.MeasurementType != EAdaptedMeasurementType.UserdefMeasurementChild
                    && live_elem.MeasurementType != EAdaptedMeasurementType.UserdefMeasurementParent
                    && live_elem.MeasurementKind != EMeasurementKind.Raw)
                {
                    //  Vektor als Ganzes nur 1 x ausgeben
                    if (live_elem.MeasurementKind != EMeasurementKind.Vector
                     || vector_out == false)
                    {
                        // For example, the elements [Vector a, Vector b, RMS c] write the
                        // registers of a and c only. The vector b is skipped because vector_out is
                        // already true.
                        CLAdaptedMeasurementHandler h = new CLAdaptedMeasurementHandler(live_elem);
                        h.OutputRegisterTable(stream);
                        // The flag is set only after the output, so the first active vector is the
                        // one that is written.
                        if (live_elem.MeasurementKind == EMeasurementKind.Vector)
                        {
                            vector_out = true;
                        }
                    }
                }
            }
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe des ApplicationTables
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputApplicationTable(CLCMMConfig stream)
        {
            Hashtable attributes;

            //  Register zusätzlich ausgeben
            attributes = new Hashtable(2);
            // Maps the state's Index, shifted by one, to the ID the stream has assigned to the
            // state. For example, Index 3 with stream ID 17 gives SourceID "4" and DestID "17".
            attributes.Add("SourceID", (MachineState.Index + 1).ToString());
            attributes.Add("DestID", stream.FindIdOfObject(MachineState).ToString());
            stream.AddTag("IDItem", attributes);
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe der Anwendung für den CMM-Treiber
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputMachineStateApplication(CLCMMConfig stream)
        {
            int owner_id;
            Hashtable attributes;

            // An inactive machine state writes no application at all, so its sequencer, vector
            // splitter and processing sequences are also left out.
            if (MachineState.Active == false)
            {
                return;
            }

            owner_id = stream.FindIdOfObject(MachineState);
            attributes = new Hashtable(2);
            attributes.Add("ID", owner_id.ToString());
            // Uses the same shifted index as the SourceID of the application table, so both refer
            // to the state in the same way.
            attributes.Add("MachineState", MachineState.Index + 1);
            stream.StartTag("MachineStateApplication", attributes);
            // The alias shows the index without the shift. For an owner node "A", Index 2 and node
            // name "B", it reads for 'A\2' (B).
            stream.AddTag("Alias", string.Format("for '{0}\\{1}' ({2})", (MachineState.Owner as CLElementBase).NodeName, MachineState.Index, MachineState.NodeName));
            // The sequencer is written outside ProcessingSequenceList, and before it.
            OutputSequencer(stream);
            stream.StartTag("ProcessingSequenceList");
            // The vector splitter goes first in the list, so it comes before the sequences of the
            // individual measurements.
            OutputVectorSplitter(stream);
            OutputProcessingSequences(stream);
            stream.EndTag();//  "ProcessingSequenceList"
            stream.EndTag();//  "MachineStateApplication"
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe des VectorSplitters
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputVectorSplitter(CLCMMConfig stream)
        {
            bool vector_channel;
            int x_harmonics;
            CLAdaptedMeasurement prime_vector;
            int input_id;
            double reference;
            int phase_x;
            int phase_y;
            int phase_fn;

            //  prüfen ob es ein Vektor-Kanal gibt
            vector_channel = false;
            // Pre-scan: the splitter section is written only if at least one active vector
            // measurement exists. Otherwise nothing at all is added to the stream.
            foreach (CLMemberBase meas in MachineState.ElementList)
            {
                CLAdaptedMeasurement live_elem = meas as CLAdaptedMeasurement;

                if (live_elem != null && live_elem.Active == true
                    && live_elem.MeasurementKind == EMeasurementKind.Vector)
                {
                    vector_channel = true;
                    break;
                }
            }
            if (!vector_channel)
            {
                return;
            }

            //  Initialisierung ------------------------------------------------
            x_harmonics = 0;
            phase_x = 0;
            phase_y = 0;
            phase_fn = 0;
            prime_vector = null;
            // -----------------------------------------------------------------
            //  Vector Splitter in der Processing-Liste anhängen.
            //  Der Vektorsplitter wird mit dem ersten Vol-Kanal verknüpt.
            //  Ansonsten sind mehrere Vektorsplitter notwendig.
            //
            stream.StartTag("ProcessingSequence");
            stream.AddTag("Alias", string.Format("for vector measurements of '{0}\\{1} ({2})'", (MachineState.Owner as CLElementBase).NodeName, MachineState.Index, MachineState.NodeName));
            // The splitter's single input is the register of the machine state itself. The
            // per-vector registers found below are written as its outputs.
            input_id = stream.FindIdOfObject(MachineState);
            stream.StartTag("ProcessBlockList");
            stream.StartTag("VectorSplitter");
            stream.StartTag("Inputs");
            stream.AddTag("Port", "ValueRegisterID", input_id.ToString());
            stream.EndTag();
            stream.StartTag("Outputs");
            //  alle Port-spezifischen Daten der Vektor raussuchen
            foreach (CLMemberBase meas in MachineState.ElementList)
            {
                CLAdaptedMeasurement live_elem;
                live_elem = meas as CLAdaptedMeasurement;

                // Reset for every element, so a reference value does not carry over from one port
                // to the next. Ports without the ProcessBlockReference flag are written with 0.
                reference = 0.0;
                if (live_elem != null && live_elem.Active == true
                    && live_elem.MeasurementKind == EMeasurementKind.Vector)
                {
                    if (prime_vector == null)
                    {
                        prime_vector = live_elem;
                    }
                    // If several elements have the same vector type, the last one in list order
                    // sets the harmonic value.
                    if (live_elem.MeasurementType == EAdaptedMeasurementType.CrestXVector)
                    {
                        // X values are read from the Harmonic parameter. The Y values below are
                        // read from Harmonic2.
                        x_harmonics = Convert.ToInt32(live_elem.ParameterList.Contents(EMeasurementParameterNames.Harmonic, null));
                    }
                    if (live_elem.MeasurementType == EAdaptedMeasurementType.CrestXVectorPhase)
                    {
                        phase_x = Convert.ToInt32(live_elem.ParameterList.Contents(EMeasurementParameterNames.Harmonic, null));
                    }
                    if (live_elem.MeasurementType == EAdaptedMeasurementType.CrestYVector)
                    {
                        phase_y = Convert.ToInt32(live_elem.ParameterList.Contents(EMeasurementParameterNames.Harmonic2, null));
                    }
                    if (live_elem.MeasurementType == EAdaptedMeasurementType.CrestYVectorPhase)
                    {
                        phase_fn = Convert.ToInt32(live_elem.ParameterList.Contents(EMeasurementParameterNames.Harmonic2, null));
                    }
                    if ( live_elem.MeasurementFlags(EMeasurementFlags.ProcessBlockReference) == true)
                    {
                        reference = Convert.ToDouble(live_elem.ParameterList.Contents(EMeasurementParameterNames.UserDefined2, null));
                    }
                    CLAdaptedMeasurementHandler h = new CLAdaptedMeasurementHandler(live_elem);
                    // Each vector port points at the register ID of its own measurement, which
                    // reuses input_id after the splitter input has been written.
                    input_id = stream.FindIdOfObject(live_elem);
                    Hashtable attributes = new Hashtable(2);
                    attributes.Add("Measurement", CLEnumTextAttribute.GetText(live_elem.MeasurementType));
                    attributes.Add("ValueRegisterID", input_id.ToString());
                    attributes.Add("Reference", CLNumberFormatter.ToCMMString(reference));
                    // One VectorPort is written for every active vector element, unlike the
                    // register table, where only the first vector is written.
                    stream.AddTag("VectorPort", attributes);
                }
            }
            // Closes "Outputs". The harmonic tags that follow are children of the VectorSplitter,
            // not of the outputs.
            stream.EndTag();
            // Only positive values are written. A harmonic of 0, or one with no matching element,
            // is left out of the file.
            if (x_harmonics > 0)
            {
                stream.AddTag("XHarmonic", x_harmonics.ToString());
            }
            if (phase_x > 0)
            {
                stream.AddTag("XHarmonicPhase", phase_x.ToString());
            }
            if (phase_y > 0)
            {
                stream.AddTag("YHarmonic", phase_y.ToString());
            }
            if (phase_fn > 0)
            {
                stream.AddTag("YHarmonicPhase", phase_fn.ToString());
            }
            stream.EndTag();//  "VectorSplitter"
            stream.EndTag();//  "ProcessBlockList"
            stream.EndTag();//  "ProcessingSequence"
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe der Messkanäle
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputProcessingSequences(CLCMMConfig stream)
        {
            // Unlike OutputRegisterTable, this loop filters on Active only. Vector, raw and
            // user-defined measurements each write their own processing sequence.
            foreach (CLMemberBase meas in MachineState.ElementList)
            {
                CLAdaptedMeasurement live_elem;

                live_elem = meas as CLAdaptedMeasurement;
                if (live_elem != null && live_elem.Active == true)
                {
                    CLAdaptedMeasurementHandler h = new CLAdaptedMeasurementHandler(live_elem);
                    h.OutputProcessingSequence(stream);
                }
            }
        }

        // --------------------------------------------------------------------------
        /// <summary>
        /// Ausgabe des Sequencer-Abschnitts der Konfigurationsdatei
        /// </summary>
        /// <param name="stream">Stream für die Ausgabe</param>
        // --------------------------------------------------------------------------
        public void OutputSequencer(CLCMMConfig stream)
        {
            bool output_sequencer = false;
            bool vector_request = false;
            Hashtable attributes;
            int id;
        
            foreach (CLMemberBase meas in MachineState.ElementList)
            {
                CLAdaptedMeasurement live_elem;

                live_elem = meas as CLAdaptedMeasurement;
                if (live_elem != null && live_elem.Active == true)
                {
                    // Only RMS measurements, digital inputs and vectors are requested by the
                    // sequencer. Other kinds get no Request entry.
                    if (live_elem.MeasurementKind == EMeasurementKind.RMSMeasurement
                     || live_elem.MeasurementKind == EMeasurementKind.DigitalInput
                     || live_elem.MeasurementKind == EMeasurementKind.Vector)
                    {
                        // Only the first active vector produces a request. Any later vector is
                        // skipped once vector_request is set.
                        if (!(live_elem.MeasurementKind == EMeasurementKind.Vector && vector_request))
                        {
                            // The Sequencer and Requests tags are opened on the first qualifying
                            // element only. Because of this, a state without any qualifying
                            // element writes no empty Sequencer.
                            if (!output_sequencer)
                            {
                                stream.StartTag("Sequencer");
                                stream.StartTag("Requests");
                                output_sequencer = true;
                            }
                            id = 0;
                            if (live_elem.MeasurementKind != EMeasurementKind.Vector)
                            {
                                id = stream.FindIdOfObject(live_elem);
                            }
                            else
                            {
                                vector_request = true;
                                // A vector request points at the ID of the element's owner instead
                                // of the measurement, so a single request covers all vectors of
                                // that owner.
                                id = stream.FindIdOfObject(live_elem.Owner as CLElementBase);
                            }
                            attributes = new Hashtable(2);
                            attributes.Add("InputBlockID", id.ToString());
                            double dblRequest = 0.0;
                            // TimerIntervall is preferred. Intervall is read only if
                            // TimerIntervall is missing or is not a CLPhysicalParameter.
                            CLPhysicalParameter param = live_elem.ParameterList[EAdaptedMeasurementParameterNames.TimerIntervall] as CLPhysicalParameter;
                            if (param == null)
                            {
                                param = live_elem.ParameterList[EAdaptedMeasurementParameterNames.Intervall] as CLPhysicalParameter;
                            }
                            if ( param != null)
                            {
                                try
                                {
                                    // Converts seconds to milliseconds. For example, a parameter
                                    // of 0.5 gives 500.
                                    dblRequest = param.D * 1000.0; //Params are in seconds, compass need ms
                                }
                                catch
                                {
                                    // If reading the value throws, the request is still written,
                                    // only without a TimerInterval.
                                    dblRequest = 0.0;
                                }
                            }
                            // A zero or negative interval leaves out the attribute, so the request
                            // is written with InputBlockID only.
                            if (dblRequest > 0.0)
                            {
                                attributes.Add("TimerInterval", CLNumberFormatter.ToCMMString(dblRequest));
                            }
                            stream.AddTag("Request", attributes);
                        }
                    }
                }
            }
            // Closes Requests and Sequencer only when they were opened above, so the tags stay
            // balanced.
            if (output_sequencer)
            {
                stream.EndTag();//  "Requests"
                stream.EndTag();//  "Sequencer"
            }
        }
        #endregion
    }
}
