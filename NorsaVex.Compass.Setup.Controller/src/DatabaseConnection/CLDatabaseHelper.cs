/*
 * Translates between the two setup measurement-type enums and MeasName, and builds NodeKey values
 * by swapping '/'-separated segments. The four switch methods form two pairs of forward and
 * reverse lookups. A value with no case is not thrown: it goes to ErrorHandler's Debug log and
 * comes back as the None/none sentinel, so callers must check for that sentinel. The NodeKey
 * helpers split a key's text on '/' and replace or reuse segments by position, so they need keys
 * with enough segments to index. Every member is static and no state is shared, so calls may come
 * in any order.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// Holds only static helpers and has no fields, so there is nothing to set up before calling
	/// them.
	/// </summary>
	public class CLDatabaseHelper
	{
		/// <summary>
		/// Each of the 31 listed primary types maps to the MeasName member with the same name.
		/// GetPrimaryMeasurementTypeFromMeasName covers exactly the same 31 names, so a value from
		/// this list survives a round trip through both methods unchanged.
		/// </summary>
		public static MeasName GetMeasNameFromPrimaryMeasurementType(EPrimaryMeasurementType pmType)
		{
			switch (pmType)
			{
				case EPrimaryMeasurementType.secondaryIptScale:
					{
						return MeasName.secondaryIptScale;
					}
				case EPrimaryMeasurementType.tachoRpm:
					{
						return MeasName.tachoRpm;
					}
				case EPrimaryMeasurementType.howlerRelative:
					{
						return MeasName.howlerRelative;
					}
				case EPrimaryMeasurementType.howlerRadial:
					{
						return MeasName.howlerRadial;
					}
				case EPrimaryMeasurementType.spmDeltaMax:
					{
						return MeasName.spmDeltaMax;
					}
				case EPrimaryMeasurementType.spmSvMax:
					{
						return MeasName.spmSvMax;
					}
				case EPrimaryMeasurementType.s1g1:
					{
						return MeasName.s1g1;
					}
				case EPrimaryMeasurementType.s1g2:
					{
						return MeasName.s1g2;
					}
				case EPrimaryMeasurementType.s1g3:
					{
						return MeasName.s1g3;
					}
				case EPrimaryMeasurementType.s1g4:
					{
						return MeasName.s1g4;
					}
				case EPrimaryMeasurementType.s2g1:
					{
						return MeasName.s2g1;
					}
				case EPrimaryMeasurementType.s2g2:
					{
						return MeasName.s2g2;
					}
				case EPrimaryMeasurementType.s2g3:
					{
						return MeasName.s2g3;
					}
				case EPrimaryMeasurementType.s2g4:
					{
						return MeasName.s2g4;
					}
				case EPrimaryMeasurementType.s3g1:
					{
						return MeasName.s3g1;
					}
				case EPrimaryMeasurementType.s3g2:
					{
						return MeasName.s3g2;
					}
				case EPrimaryMeasurementType.s3g3:
					{
						return MeasName.s3g3;
					}
				case EPrimaryMeasurementType.s3g4:
					{
						return MeasName.s3g4;
					}
				case EPrimaryMeasurementType.s4g1:
					{
						return MeasName.s4g1;
					}
				case EPrimaryMeasurementType.s4g2:
					{
						return MeasName.s4g2;
					}
				case EPrimaryMeasurementType.s4g3:
					{
						return MeasName.s4g3;
					}
				case EPrimaryMeasurementType.s4g4:
					{
						return MeasName.s4g4;
					}
				case EPrimaryMeasurementType.s3g5:
					{
						return MeasName.s3g5;
					}
				case EPrimaryMeasurementType.s4g5:
					{
						return MeasName.s4g5;
					}
				case EPrimaryMeasurementType.maM6:
					{
						return MeasName.maM6;
					}
				case EPrimaryMeasurementType.s1cage:
					{
						return MeasName.s1cage;
					}
				case EPrimaryMeasurementType.ssiBit0Sum:
					{
						return MeasName.ssiBit0Sum;
					}
				case EPrimaryMeasurementType.ssiBit1Sum:
					{
						return MeasName.ssiBit1Sum;
					}
				case EPrimaryMeasurementType.ssiBit2Sum:
					{
						return MeasName.ssiBit2Sum;
					}
				case EPrimaryMeasurementType.ssiBit3Sum:
					{
						return MeasName.ssiBit3Sum;
					}
				case EPrimaryMeasurementType.ssiBit4Sum:
					{
						return MeasName.ssiBit4Sum;
					}
				// Any value without a case reaches this branch, including members added to
				// EPrimaryMeasurementType later without a matching case here. The value is logged
				// and MeasName.None is returned, so a missing mapping shows up as None downstream
				// rather than as an exception.
				default:
					{
                        // The Exception is built only to carry a location string into the debug
                        // log. It is never thrown, so control continues to the return below.
                        ErrorHandler.GetInstance().Debug(string.Format("No switch case for Measurement Type '{0}'", pmType.ToString()), new Exception(@"DatabaseConnection\DatabaseHelper.cs"));
						return MeasName.None;
					}
			}
		}

        /// <summary>
        /// This is the inverse of GetMeasNameFromPrimaryMeasurementType over the same 31 names. A
        /// case added to one method needs its mirror in the other, or the round trip breaks for
        /// that value.
        /// </summary>
        public static EPrimaryMeasurementType GetPrimaryMeasurementTypeFromMeasName(MeasName mn)
        {
            switch (mn)
            {
                case MeasName.secondaryIptScale:
                    {
                        return EPrimaryMeasurementType.secondaryIptScale;
                    }
                case MeasName.tachoRpm:
                    {
                        return EPrimaryMeasurementType.tachoRpm;
                    }
                case MeasName.howlerRelative:
                    {
                        return EPrimaryMeasurementType.howlerRelative;
                    }
                case MeasName.howlerRadial:
                    {
                        return EPrimaryMeasurementType.howlerRadial;
                    }
                case MeasName.spmDeltaMax:
                    {
                        return EPrimaryMeasurementType.spmDeltaMax;
                    }
                case MeasName.spmSvMax:
                    {
                        return EPrimaryMeasurementType.spmSvMax;
                    }
                case MeasName.s1g1:
                    {
                        return EPrimaryMeasurementType.s1g1;
                    }
                case MeasName.s1g2:
                    {
                        return EPrimaryMeasurementType.s1g2;
                    }
                case MeasName.s1g3:
                    {
                        return EPrimaryMeasurementType.s1g3;
                    }
                case MeasName.s1g4:
                    {
                        return EPrimaryMeasurementType.s1g4;
                    }
                case MeasName.s2g1:
                    {
                        return EPrimaryMeasurementType.s2g1;
                    }
                case MeasName.s2g2:
                    {
                        return EPrimaryMeasurementType.s2g2;
                    }
                case MeasName.s2g3:
                    {
                        return EPrimaryMeasurementType.s2g3;
                    }
                case MeasName.s2g4:
                    {
                        return EPrimaryMeasurementType.s2g4;
                    }
                case MeasName.s3g1:
                    {
                        return EPrimaryMeasurementType.s3g1;
                    }
                case MeasName.s3g2:
                    {
                        return EPrimaryMeasurementType.s3g2;
                    }
                case MeasName.s3g3:
                    {
                        return EPrimaryMeasurementType.s3g3;
                    }
                case MeasName.s3g4:
                    {
                        return EPrimaryMeasurementType.s3g4;
                    }
                case MeasName.s4g1:
                    {
                        return EPrimaryMeasurementType.s4g1;
                    }
                case MeasName.s4g2:
                    {
                        return EPrimaryMeasurementType.s4g2;
                    }
                case MeasName.s4g3:
                    {
                        return EPrimaryMeasurementType.s4g3;
                    }
                case MeasName.s4g4:
                    {
                        return EPrimaryMeasurementType.s4g4;
                    }
                case MeasName.s3g5:
                    {
                        return EPrimaryMeasurementType.s3g5;
                    }
                case MeasName.s4g5:
                    {
                        return EPrimaryMeasurementType.s4g5;
                    }
                case MeasName.maM6:
                    {
                        return EPrimaryMeasurementType.maM6;
                    }
                case MeasName.s1cage:
                    {
                        return EPrimaryMeasurementType.s1cage;
                    }
                case MeasName.ssiBit0Sum:
                    {
                        return EPrimaryMeasurementType.ssiBit0Sum;
                    }
                case MeasName.ssiBit1Sum:
                    {
                        return EPrimaryMeasurementType.ssiBit1Sum;
                    }
                case MeasName.ssiBit2Sum:
                    {
                        return EPrimaryMeasurementType.ssiBit2Sum;
                    }
                case MeasName.ssiBit3Sum:
                    {
                        return EPrimaryMeasurementType.ssiBit3Sum;
                    }
                case MeasName.ssiBit4Sum:
                    {
                        return EPrimaryMeasurementType.ssiBit4Sum;
                    }
                // MeasName members used only by the adapted mapping, such as AUTO_SPEC, RPM or the
                // rtdkey names, land here. They are logged and returned as
                // EPrimaryMeasurementType.none.
                default:
                    {
                        ErrorHandler.GetInstance().Debug(string.Format("No switch case for Measurement Name '{0}'", mn.ToString()), new Exception(@"DatabaseConnection\DatabaseHelper.cs"));
                        return EPrimaryMeasurementType.none;
                    }
            }
        }

		/// <summary>
		/// Most cases map to the MeasName of the same name, with three renames: Autospectrum
		/// becomes AUTO_SPEC, RotationalSpeed becomes RPM and intgratorShort becomes s2g3. Several
		/// MeasName values, such as howlerRelative or s1g1, are also produced by the primary
		/// mapping, so a MeasName alone does not tell which enum it came from.
		/// </summary>
		public static MeasName GetMeasNameFromAdaptedMeasurementType(EAdaptedMeasurementType amType)
		{
			switch (amType)
			{
				case EAdaptedMeasurementType.Autospectrum:
					{
						return MeasName.AUTO_SPEC;
					}
				case EAdaptedMeasurementType.RotationalSpeed:
					{
						return MeasName.RPM;
					}
				case EAdaptedMeasurementType.timeLeft:
					{
						return MeasName.timeLeft;
					}
				case EAdaptedMeasurementType.radialPos:
					{
						return MeasName.radialPos;
					}
				case EAdaptedMeasurementType.mon1Block1:
					{
						return MeasName.mon1Block1;
					}
				case EAdaptedMeasurementType.mon1Block2:
					{
						return MeasName.mon1Block2;
					}
				case EAdaptedMeasurementType.mon1Block3:
					{
						return MeasName.mon1Block3;
					}
				case EAdaptedMeasurementType.mon1Block4:
					{
						return MeasName.mon1Block4;
					}
				case EAdaptedMeasurementType.smaxcjBlock1:
					{
						return MeasName.smaxcjBlock1;
					}
				case EAdaptedMeasurementType.generatorPwr:
					{
						return MeasName.generatorPwr;
					}
				case EAdaptedMeasurementType.howlerRelative:
					{
						return MeasName.howlerRelative;
					}
                // This case reuses a primary-style name. For example, intgratorShort yields
                // MeasName.s2g3, which is also what EPrimaryMeasurementType.s2g3 yields.
                case EAdaptedMeasurementType.intgratorShort:
					{
						return MeasName.s2g3;
					}
				case EAdaptedMeasurementType.secondaryIptScale:
					{
						return MeasName.secondaryIptScale;
					}
				case EAdaptedMeasurementType.howlerRadial:
					{
						return MeasName.howlerRadial;
					}
				case EAdaptedMeasurementType.spmDeltaMax:
					{
						return MeasName.spmDeltaMax;
					}
				case EAdaptedMeasurementType.spmSvMax:
					{
						return MeasName.spmSvMax;
					}
				case EAdaptedMeasurementType.s1g1:
					{
						return MeasName.s1g1;
					}
				case EAdaptedMeasurementType.s1g2:
					{
						return MeasName.s1g2;
					}
				case EAdaptedMeasurementType.ssiBit0Sum:
					{
						return MeasName.ssiBit0Sum;
					}
				case EAdaptedMeasurementType.ssiBit1Sum:
					{
						return MeasName.ssiBit1Sum;
					}
				case EAdaptedMeasurementType.ssiBit2Sum:
					{
						return MeasName.ssiBit2Sum;
					}
				case EAdaptedMeasurementType.ssiBit3Sum:
					{
						return MeasName.ssiBit3Sum;
					}
				case EAdaptedMeasurementType.ssiBit4Sum:
					{
						return MeasName.ssiBit4Sum;
					}
				case EAdaptedMeasurementType.rtdkey0:
					{
						return MeasName.rtdkey0;
					}
				case EAdaptedMeasurementType.rtdkey1:
					{
						return MeasName.rtdkey1;
					}
				case EAdaptedMeasurementType.rtdkey2:
					{
						return MeasName.rtdkey2;
					}
				case EAdaptedMeasurementType.rtdkey3:
					{
						return MeasName.rtdkey3;
					}
				case EAdaptedMeasurementType.rtdknf:
					{
						return MeasName.rtdknf;
					}

				// Unmapped adapted types are logged and returned as MeasName.None, the same
				// sentinel the primary mapping uses.
				default:
					{
						ErrorHandler.GetInstance().Debug(string.Format("No switch case for Measurement Type '{0}'", amType.ToString()), new Exception(@"DatabaseConnection\DatabaseHelper.cs"));
						return MeasName.None;
					}
			}
		}

        /// <summary>
        /// This is the inverse of GetMeasNameFromAdaptedMeasurementType. The cases are listed in a
        /// different order, which does not matter in a switch. It also has one extra case,
        /// tachoRpm, which has no adapted counterpart.
        /// </summary>
        public static EAdaptedMeasurementType GetAdaptedMeasurementTypeFromMeasName(MeasName mn)
        {
            switch (mn)
            {
                case MeasName.AUTO_SPEC:
                    {
                        return EAdaptedMeasurementType.Autospectrum;
                    }
                case MeasName.RPM:
                    {
                        return EAdaptedMeasurementType.RotationalSpeed;
                    }
                case MeasName.timeLeft:
                    {
                        return EAdaptedMeasurementType.timeLeft;
                    }
                case MeasName.radialPos:
                    {
                        return EAdaptedMeasurementType.radialPos;
                    }
                case MeasName.mon1Block3:
                    {
                        return EAdaptedMeasurementType.mon1Block3;
                    }
                case MeasName.mon1Block2:
                    {
                        return EAdaptedMeasurementType.mon1Block2;
                    }
                case MeasName.mon1Block1:
                    {
                        return EAdaptedMeasurementType.mon1Block1;
                    }
                // MeasName.tachoRpm is mapped to none on purpose here, so unlike the default
                // branch it returns the sentinel without writing a debug log entry.
                case MeasName.tachoRpm:
                    {
                        return EAdaptedMeasurementType.none;
                    }
                case MeasName.mon1Block4:
                    {
                        return EAdaptedMeasurementType.mon1Block4;
                    }
                case MeasName.smaxcjBlock1:
                    {
                        return EAdaptedMeasurementType.smaxcjBlock1;
                    }
                case MeasName.generatorPwr:
                    {
                        return EAdaptedMeasurementType.generatorPwr;
                    }
                case MeasName.howlerRelative:
                    {
                        return EAdaptedMeasurementType.howlerRelative;
                    }
                // Reversing the rename above means that a MeasName.s2g3 obtained from
                // EPrimaryMeasurementType.s2g3 comes back here as intgratorShort. Round trips hold
                // only within the same enum pair.
                case MeasName.s2g3:
                    {
                        return EAdaptedMeasurementType.intgratorShort;
                    }
                case MeasName.secondaryIptScale:
                    {
                        return EAdaptedMeasurementType.secondaryIptScale;
                    }
                case MeasName.howlerRadial:
                    {
                        return EAdaptedMeasurementType.howlerRadial;
                    }
                case MeasName.spmDeltaMax:
                    {
                        return EAdaptedMeasurementType.spmDeltaMax;
                    }
                case MeasName.spmSvMax:
                    {
                        return EAdaptedMeasurementType.spmSvMax;
                    }
                case MeasName.s1g1:
                    {
                        return EAdaptedMeasurementType.s1g1;
                    }
                case MeasName.s1g2:
                    {
                        return EAdaptedMeasurementType.s1g2;
                    }
                case MeasName.ssiBit0Sum:
                    {
                        return EAdaptedMeasurementType.ssiBit0Sum;
                    }
                case MeasName.ssiBit1Sum:
                    {
                        return EAdaptedMeasurementType.ssiBit1Sum;
                    }
                case MeasName.ssiBit2Sum:
                    {
                        return EAdaptedMeasurementType.ssiBit2Sum;
                    }
                case MeasName.ssiBit3Sum:
                    {
                        return EAdaptedMeasurementType.ssiBit3Sum;
                    }
                case MeasName.ssiBit4Sum:
                    {
                        return EAdaptedMeasurementType.ssiBit4Sum;
                    }
                case MeasName.rtdkey0:
                    {
                        return EAdaptedMeasurementType.rtdkey0;
                    }
                case MeasName.rtdkey1:
                    {
                        return EAdaptedMeasurementType.rtdkey1;
                    }
                case MeasName.rtdkey2:
                    {
                        return EAdaptedMeasurementType.rtdkey2;
                    }
                case MeasName.rtdkey3:
                    {
                        return EAdaptedMeasurementType.rtdkey3;
                    }
                case MeasName.rtdknf:
                    {
                        return EAdaptedMeasurementType.rtdknf;
                    }
                // Names that exist only in the primary mapping, such as s3g4 or maM6, fall through
                // to here. They are logged and returned as none.
                default:
                    {
                        ErrorHandler.GetInstance().Debug(string.Format("No switch case for Measurement Name '{0}'", mn.ToString()), new Exception(@"DatabaseConnection\DatabaseHelper.cs"));
                        return EAdaptedMeasurementType.none;
                    }
            }
        }

        /// <summary>
        /// Keeps the first two segments of the key's text and ApplicationId, and puts id in the
        /// third segment. Anything after the third segment is dropped: "srv/db/17/4" with id 42
        /// becomes "srv/db/42".
        /// </summary>
        public static NodeKey GetNodeKey(NodeKey nodeKey, int id)
		{
			// The key text needs at least three segments. With fewer, the assignment to sa[2]
			// below throws IndexOutOfRangeException.
			string[] sa = nodeKey.ToString().Split(new char[] { '/' });
			sa[2] = id.ToString();
			// The rebuilt key keeps the original ApplicationId by passing it along with the new
			// text.
			return new NodeKey(nodeKey.ApplicationId, sa[0] + "/" + sa[1] + "/" + sa[2]);
		}

		/// <summary>
		/// Starts from localKey and overwrites its first two segments with nodeKey's Server and
		/// Database, keeping every later segment. For example, localKey "x/y/7/3" with Server "srv"
		/// and Database "db" gives "srv/db/7/3".
		/// </summary>
		public static NodeKey GetNodeKey(NodeKey nodeKey, string localKey)
		{
			// localKey needs at least two segments, or the writes to sa[0] and sa[1] throw
			// IndexOutOfRangeException.
			string[] sa = localKey.Split(new char[] { '/' });
			sa[0] = nodeKey.Server;
			sa[1] = nodeKey.Database;

			// Unlike the other two builders, this one creates the NodeKey from the joined text
			// alone and does not pass nodeKey.ApplicationId.
			return new NodeKey(String.Join("/", sa));            
		}

		/// <summary>
		/// Builds a key from nodeKey's first two text segments and localKey's third segment,
		/// dropping anything after that. For example, nodeKey "srv/db/5" with localKey "x/y/9/2"
		/// gives "srv/db/9".
		/// </summary>
		public static NodeKey GetChannelNodeKey(NodeKey nodeKey, string localKey)
		{
            string[] sa = localKey.Split(new char[] { '/' });
            // A localKey with at most two segments has no third segment to borrow. In that case
            // the same nodeKey instance is returned as it is, rather than a new key.
            if (sa.Length <= 2)
            {
                return nodeKey;
            }

            // The first two segments come from nodeKey's string form, not from its Server and
            // Database properties as in the overload above. That string needs at least two
            // segments to index.
            string[] splittedNodeKey = nodeKey.ToString().Split(new char[] { '/' });
			// ApplicationId is carried over from nodeKey, as in the id-based overload.
			return new NodeKey(nodeKey.ApplicationId, splittedNodeKey[0] + "/" + splittedNodeKey[1] + "/" + sa[2]);
		}
	}
}
