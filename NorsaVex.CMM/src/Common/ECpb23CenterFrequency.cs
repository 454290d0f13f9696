/*
 * Enumerations that map CPB band centre frequencies and the BCS detector type to their text in the
 * setup XML. XmlSerializer reads and writes the XmlEnum text, so a setup must contain exactly
 * these strings. The integer value of each member is its position in the list.
 */
using System.Xml.Serialization;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Centre frequencies of the 23% (third octave) CPB bands. As with the other CPB lists, the
    /// XML text is the frequency (two decimals below 100) and the integers are positions.
    /// </summary>
    public enum ECpb23CenterFrequency
    {
        /// <summary>
        /// The list starts at position 0, so Freq_1_0 is 0 and Freq_10_0 is 10, written as "10.00".
        /// Inserting a member shifts every later integer.
        /// </summary>
        [XmlEnum("1.00")]
        Freq_1_0,
        [XmlEnum("1.25")]
        Freq_1_25,
        [XmlEnum("1.60")]
        Freq_1_6,
        [XmlEnum("2.00")]
        Freq_2_0,
        [XmlEnum("2.50")]
        Freq_2_5,
        [XmlEnum("3.15")]
        Freq_3_15,
        [XmlEnum("4.00")]
        Freq_4_0,
        [XmlEnum("5.00")]
        Freq_5_0,
        [XmlEnum("6.30")]
        Freq_6_3,
        [XmlEnum("8.00")]
        Freq_8_0,
        [XmlEnum("10.00")]
        Freq_10_0,
        [XmlEnum("12.50")]
        Freq_12_5,
        [XmlEnum("16.00")]
        Freq_16_0,
        [XmlEnum("20.00")]
        Freq_20_0,
        [XmlEnum("25.00")]
        Freq_25_0,
        [XmlEnum("31.50")]
        Freq_31_5,
        [XmlEnum("40.00")]
        Freq_40_0,
        [XmlEnum("50.00")]
        Freq_50_0,
        [XmlEnum("63.00")]
        Freq_63_0,
        [XmlEnum("80.00")]
        Freq_80_0,
        /// <summary>
        /// From 100 upward the text has no decimals, so "100.00" in a setup would not match.
        /// Freq_100 is position 20 and Freq_20000 is position 43.
        /// </summary>
        [XmlEnum("100")]
        Freq_100,
        [XmlEnum("125")]
        Freq_125,
        [XmlEnum("160")]
        Freq_160,
        [XmlEnum("200")]
        Freq_200,
        [XmlEnum("250")]
        Freq_250,
        [XmlEnum("315")]
        Freq_315,
        [XmlEnum("400")]
        Freq_400,
        [XmlEnum("500")]
        Freq_500,
        [XmlEnum("630")]
        Freq_630,
        [XmlEnum("800")]
        Freq_800,
        [XmlEnum("1000")]
        Freq_1000,
        [XmlEnum("1250")]
        Freq_1250,
        [XmlEnum("1600")]
        Freq_1600,
        [XmlEnum("2000")]
        Freq_2000,
        [XmlEnum("2500")]
        Freq_2500,
        [XmlEnum("3150")]
        Freq_3150,
        [XmlEnum("4000")]
        Freq_4000,
        [XmlEnum("5000")]
        Freq_5000,
        [XmlEnum("6300")]
        Freq_6300,
        [XmlEnum("8000")]
        Freq_8000,
        [XmlEnum("10000")]
        Freq_10000,
        [XmlEnum("12500")]
        Freq_12500,
        [XmlEnum("16000")]
        Freq_16000,
        [XmlEnum("20000")]
        Freq_20000
    }

    /// <summary>
    /// Detector of a BCS measurement.
    /// </summary>
    public enum EBcsDetectorType
    {
        /// <summary>
        /// This is the only detector type; any other text in the XML fails to deserialise.
        /// </summary>
        [XmlEnum("HighPass")]
        HighPass
    }
}
