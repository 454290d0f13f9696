/*
 * Turns one tab-separated logbook line from a device into a LogBookItem. ParseItem splits the line
 * into identifier, date, time and message, then reads bit fields of the decimal identifier: an
 * alarm group, an event code that indexes LookupTable.ErrorSource, and a block or socket number.
 * The descriptor's socket flag picks which GetSourceInfo overload names the source, and both
 * overloads share one cache, so each key is looked up once per parser instance. ParseDate builds
 * the local timestamp, and the nested TextMapping adds the block's High or Low state to
 * DualMoniabs messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using log4net;

namespace NorsaVex.Compass.Setup.Controller
{
    class EventParser
    {
        // Identification bits
        protected const uint GroupMask = 0x00F00000;
        /// <summary>
        /// Identifier layout as decoded here: bits 20–23 are the group, bits 12–19 the event code
        /// and bits 0–7 the block or socket number; each shift is applied to the right after
        /// masking. Example: decimal 3424261 is 0x344005, giving group 3, event 0x44 = 68 and block
        /// 5.
        /// </summary>
        protected const int LeftShiftGroup = 20;
        protected const uint EventMask = 0x000FF000;
        protected const int LeftShiftEvent = 12;
        /// <summary>
        /// Bits 8–11 fall under none of the masks and are ignored.
        /// </summary>
        protected const uint BlockSocketNoMask = 0x000000FF;

        protected const char LogbookEol = '\n';
        /// <summary>
        /// Field separator; ParseItem accepts only lines that split into exactly four fields.
        /// </summary>
        protected const char LogbookTab = '\t';

        /// <summary>
        /// Scale factors that turn a one- or two-digit fraction of a second into milliseconds, e.g.
        /// "5" → 500 and "25" → 250.
        /// </summary>
        private const int TimeResolutionTen = 10;
        private const int TimeResolutionHundred = 100;

        private static readonly ILog ObjLogger = LogManager.GetLogger("LogbookReader");

        /// <summary>
        /// Module whose ElementList is searched for channels when a source is given by probe
        /// reference.
        /// </summary>
        private readonly CLSMM smModule;

        /// <summary>
        /// Fetched once in the constructor; the block-name source search and TextMapping both scan
        /// it in order and take the first match.
        /// </summary>
        private readonly ArrayList parameterList;

        // Contents
        private const string StringUndefined = "[Undefined]";

        private readonly TextMapping objTextMapping;

        /// <summary>
        /// The parameter list must be fetched before TextMapping is built, because TextMapping
        /// keeps the same list reference.
        /// </summary>
        public EventParser(CLSMM smm)
        {
            smModule = smm;
            parameterList = smModule.RecursiveParameters();

            objTextMapping = new TextMapping(parameterList);
        }

        /// <summary>
        /// Returns null for a null or empty line, or for one without exactly four tab fields. Any
        /// other failure, such as a non-numeric identifier or a malformed date, is rethrown as a
        /// plain Exception carrying only the original message. The index is stored as given and is
        /// not read from the line.
        /// </summary>
        public LogBookItem ParseItem(string eventString, int index)
        {
            try
            {
                if (string.IsNullOrEmpty(eventString))
                {
                    return null;
                }

                var eventItems = eventString.Split(LogbookTab);
                if (eventItems.Length != 4)
                {
                    return null;
                }

                var sourceName = string.Empty;
                // The identifier is decimal text; UInt32.Parse throws on anything else, and the
                // catch below rewraps it.
                var blockIdentifier = UInt32.Parse(eventItems[0]);

                // Low eight bits: a block number for block-name lookups, or a socket or probe
                // number for reference lookups.
                var blockNumber = blockIdentifier & BlockSocketNoMask;

                var eventDesc = GetEventDescriptor(blockIdentifier);

                // Without a descriptor the source stays empty and an error is logged, but parsing
                // carries on with the raw message text.
                if (eventDesc != null)
                    sourceName = eventDesc.IsSocketNumber ? GetSourceInfo(blockNumber,eventDesc.SourceRef) : GetSourceInfo(blockNumber,eventDesc.BlockName);
                else
                    ObjLogger.Error(string.Format("Failed to map event code from the device"));

                // The group nibble is cut to three bits, and 6 or 7 is folded to 0, so GroupInfo
                // always lies in 0–5. Example: nibble 0xE → 6 → 0; nibble 3 → 3.
                var alarmType = (blockIdentifier & GroupMask) >> LeftShiftGroup;
                alarmType = alarmType & 0x7;  // keep only three bits
                if (alarmType > 5)
                {
                    alarmType = 0;
                }

                var timeStamp = ParseDate(eventItems[1], eventItems[2]);
                var description = eventItems[3];

                // Message mapping needs the block name, so lines without a descriptor keep the
                // device text.
                if (eventDesc != null)
                {
                    description = UpdateMessageText(blockNumber, eventDesc.BlockName, eventItems[3]);
                }
                return new LogBookItem((uint) index, timeStamp, sourceName, alarmType, description);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Only DualMoniabs blocks are passed to TextMapping, so every other block keeps its device
        /// text and TextMapping's [Undefined] fallback is never reached from here.
        /// </summary>
        private string UpdateMessageText(uint blockNumber, string blockName, string deviceText)
        {
            if (blockName == LookupTable.DualMoniabs)
            {
                return objTextMapping.GetMappedValue(blockNumber, blockName, deviceText);
            }
            return deviceText;
        }

        /// <summary>
        /// Expects the date as yyMMdd and the time as HHmmss, then one separator character, then
        /// the fraction from position 7. Years 50–99 get 1900 added and 00–49 get 2000 added, e.g.
        /// 75 → 1900 + 75 and 07 → 2000 + 7.
        /// </summary>
        private DateTime ParseDate(string date, string time)
        {
            try
            {
                var twentiethCentury = 2000;
                var year = Int32.Parse(date.Substring(0, 2));
                if (year >= 50 && year <= 99)
                {
                    twentiethCentury = 1900;
                }

                year = year + twentiethCentury;
                var month = Int32.Parse(date.Substring(2, 2));
                var day = Int32.Parse(date.Substring(4, 2));

                var hour = Int32.Parse(time.Substring(0, 2));
                var minutes = Int32.Parse(time.Substring(2, 2));
                var seconds = Int32.Parse(time.Substring(4, 2));
                // A time of exactly seven characters leaves an empty fraction, which falls to the
                // last branch and makes Substring(0, 3) throw; shorter strings already throw here.
                var milliSeconds = time.Substring(7);
                int resolution;
                if (milliSeconds.Length == 1)
                {
                    resolution = Int32.Parse(milliSeconds)*TimeResolutionHundred;
                }
                else if (milliSeconds.Length == 2)
                {
                    resolution = Int32.Parse(milliSeconds) * TimeResolutionTen;
                }
                else if (milliSeconds.Length == 3)
                {
                    resolution = Int32.Parse(milliSeconds);
                }
                else
                {
                    // Four or more digits are cut, not rounded, to milliseconds, e.g. "1259" →
                    // 125.
                    resolution = Int32.Parse(milliSeconds.Substring(0, 3));
                }

                // Out-of-range parts such as month 13 throw ArgumentOutOfRangeException, which
                // reaches the generic catch.
                var stampTime = new DateTime(year, month, day,
                    hour, minutes, seconds, resolution);
                // The value has unspecified kind, which ToLocalTime treats as UTC, so the device
                // time is taken as UTC and shifted to the machine's zone.
                stampTime = stampTime.ToLocalTime();
                return stampTime;
            }
            catch (IndexOutOfRangeException iorEx)
            {
                // IndexOutOfRange and Overflow keep their types when rewrapped; everything else,
                // including FormatException from Int32.Parse, becomes a plain Exception.
                throw new IndexOutOfRangeException(iorEx.Message);
            }
            catch (OverflowException oEx)
            {
                throw new OverflowException(oEx.Message);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Cache shared by both GetSourceInfo overloads, keyed "number_reference" or
        /// "number_blockName". It lives as long as the parser, so misses such as an empty or
        /// [Undefined] name are stored too and not searched again.
        /// </summary>
        private readonly Dictionary<string, string> refMapping = new Dictionary<string, string>();

        /// <summary>
        /// Resolves a source given by reference instead of block name. For A, B or C it returns the
        /// FullName of the first channel whose MeasureProbe value equals the number followed by the
        /// reference letter, e.g. block 3 with A → "3A", or empty when no channel matches.
        /// ParentSocket formats the localized socket text with the number, and Unknown gives
        /// [Undefined].
        /// </summary>
        private string GetSourceInfo(uint sourceIndex, SourceReference sourceRef)
        {
            try
            {
                var refKey = string.Format("{0}_{1}",sourceIndex, sourceRef);
                if (refMapping.ContainsKey(refKey))
                {
                    return refMapping[refKey];
                }
                
                var sourceName = string.Empty;
                switch (sourceRef)
                {
                    case SourceReference.A:
                    case SourceReference.B:
                    case SourceReference.C:
                        foreach (CLElementBase element in smModule.ElementList)
                        {
                            // Only CLChannel elements that have a MeasureProbe parameter take
                            // part, and the string comparison is exact and case-sensitive.
                            if (element is CLChannel)
                                if ((element as CLChannel).ParameterList[EChannelParameterNames.MeasureProbe] != null)
                                {
                                    var parameterValue = (element as CLChannel).ParameterList[EChannelParameterNames.MeasureProbe].Val;
                                    var indexString = string.Format("{0}{1}", sourceIndex, sourceRef);
                                    if (string.Equals(parameterValue, indexString))
                                    {
                                        sourceName = element.FullName;
                                        // Leaves the foreach; the break after the loop then leaves
                                        // the switch.
                                        break;
                                    }
                                }
                        }
                        break;
                    case SourceReference.ParentSocket:
                        sourceName = String.Format(CLTextRepository.Instance.GetText("Logbook.Reader.SocketNumberPresentation.Text"), sourceIndex);
                        break;
                    case SourceReference.Unknown:
                        sourceName = StringUndefined;
                        break;
                    default:
                        break;
                }
                // Reached only after the ContainsKey miss above, so Add does not meet an existing
                // key.
                refMapping.Add(refKey, sourceName);

                return sourceName;
            }
            catch (IndexOutOfRangeException iorEx)
            {
                throw new IndexOutOfRangeException(iorEx.Message);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Resolves a source by finding the first parameter whose BlockName equals the block name
        /// and whose BlockNumber parses to the same number. It returns that parameter's owning
        /// element's FullName, or [Undefined] when nothing matches.
        /// </summary>
        private string GetSourceInfo(uint blockNumber, string blockName)
        {
            var refKey = string.Format("{0}_{1}", blockNumber, blockName);
            if (refMapping.ContainsKey(refKey))
            {
                return refMapping[refKey];
            }

            // These three block names give an empty source; the check runs after the cache lookup
            // and its result is not cached.
            if (string.Equals(blockName, LookupTable.SystemEvent) || 
                string.Equals(blockName,LookupTable.FlashLoader) ||
                string.Equals(blockName, LookupTable.PowerMon))
            {
                return string.Empty;
            }

            CLParameterBase parameter = null;
            foreach (CLParameterBase dataItem in parameterList)
            {
                uint blockNo = 0;
                // An empty BlockNumber counts as 0, so block number 0 also matches parameters
                // without one; a non-numeric BlockNumber throws FormatException up to ParseItem.
                if (!string.IsNullOrEmpty(dataItem.BlockNumber))
                {
                    blockNo = UInt32.Parse(dataItem.BlockNumber);
                }
                if ((dataItem.BlockName == blockName) && (blockNo == blockNumber))
                {
                    parameter = dataItem;
                    break;
                }
            }
            // The owner must be a CLElementBase, or the cast throws.
            var sourceName = (parameter != null)
                                ? ((CLElementBase) parameter.Owner).FullName
                                : StringUndefined;

            refMapping.Add(refKey, sourceName);
            return sourceName;
        }

        /// <summary>
        /// Takes bits 12–19 and uses them directly as the array index; values at or past the table
        /// length return null instead of throwing. Example: 0x344005 → 0x44 → entry 68.
        /// </summary>
        private static EventDescriptor GetEventDescriptor(uint blockIdentifier)
        {
            EventDescriptor eDesc = null;

            // Lookup Event:
            var eventInfo = (blockIdentifier & EventMask) >> LeftShiftEvent;

            if (eventInfo < LookupTable.ErrorSource.Length)
            {
                eDesc = LookupTable.ErrorSource[(int)eventInfo];
            }

            return eDesc;
        }



        /// <summary>
        /// Rewrites device messages by block type. It keeps its own cache of state strings keyed
        /// "number_blockName", apart from the parser's source cache, and uses the parser's
        /// parameter list reference.
        /// </summary>
        class TextMapping
        {
            private readonly ArrayList parameterList;
            private readonly Dictionary<string, string> refMapping = new Dictionary<string, string>();

            public TextMapping(ArrayList parameterList)
            {
                this.parameterList = parameterList;
            }

            /// <summary>
            /// Block names outside the three cases return [Undefined] instead of the device text.
            /// </summary>
            public string GetMappedValue(uint blockNumber, string blockName, string deviceText)
            {
                var text = StringUndefined;

                switch (blockName)
                {
                    case LookupTable.Moniabs:
                        text = GetMappingForMoni(blockNumber, blockName, deviceText);
                        break;
                    case LookupTable.DualMoniabs:
                        text = GetMappingForDualMoni(blockNumber, blockName, deviceText);
                        break;
                    case LookupTable.Octomoniabs:
                        text = GetMappingForOctMoni(blockNumber, blockName, deviceText);
                        break;
                }

                return text;
            }

            /// <summary>
            /// Inserted after the Alert or Danger keyword; the choice comes from the second
            /// character of the block's state parameter name.
            /// </summary>
            private const string BlockStateHigh = "High";
            private const string BlockStateLow = "Low";

            /// <summary>
            /// Keywords searched for in the device text, case-sensitively; Alert is checked before
            /// Danger.
            /// </summary>
            private const string AlertString = "Alert";
            private const string DangerString = "Danger";
            private const string LimitViolated = "Lim. Violated";
            private const string Violated = "Violated";
            private const string Ended = "ended";

            /// <summary>
            /// Finds the first parameter of the block whose Name contains "_State" and maps its
            /// second character: 'H' → High, 'L' → Low, anything else → [Undefined]. Only found
            /// states are cached, so a block without one is searched again on every call. Example:
            /// state High turns "Alert on" into "Alert High on".
            /// </summary>
            private string GetMappingForDualMoni(uint blockNumber, string blockName, string deviceText)
            {
                var stateString = string.Empty;
                var refKey = string.Format("{0}_{1}", blockNumber, blockName);
                if (refMapping.ContainsKey(refKey))
                {
                    stateString = refMapping[refKey];
                }
                else
                {
                    foreach (CLParameterBase dataItem in parameterList)
                    {
                        uint blockNo = 0;
                        if (!string.IsNullOrEmpty(dataItem.BlockNumber))
                        {
                            blockNo = UInt32.Parse(dataItem.BlockNumber);
                        }
                        if ((dataItem.BlockName == blockName) && (blockNo == blockNumber) && (dataItem.Name.Contains("_State")))
                        {
                            // Name contains "_State", so it has at least six characters and
                            // Name[1] exists.
                            stateString = dataItem.Name[1] == 'H' ? BlockStateHigh : dataItem.Name[1] == 'L' ? BlockStateLow : StringUndefined;
                            refMapping.Add(refKey, stateString);
                            break;
                        }
                    }
                }
                
                var originalString = string.Empty;
                if (deviceText.Contains(AlertString))
                {
                    originalString = AlertString;
                }
                else if (deviceText.Contains(DangerString))
                {
                    originalString = DangerString;
                }

                // The text is unchanged when no state was found or neither keyword occurs;
                // otherwise Replace inserts the state after every occurrence, and [Undefined] is
                // inserted like any other state.
                return ((stateString != string.Empty) && (originalString != string.Empty)) ? deviceText.Replace(originalString, string.Format("{0} {1}", originalString, stateString)) : deviceText;
            }

            /// <summary>
            /// Moniabs and Octomoniabs texts are returned exactly as received.
            /// </summary>
            private string GetMappingForMoni(uint blockNumber, string blockName, string deviceText)
            {
                return deviceText;
            }

            private string GetMappingForOctMoni(uint blockNumber, string blockName, string deviceText)
            {
                return deviceText;
            }
        }
    }
}
