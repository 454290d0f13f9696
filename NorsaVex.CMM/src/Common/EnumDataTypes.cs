/*
 * Declares the fixed sets of values that XML settings may take, each as an enum whose XmlEnum
 * attributes give the exact text XmlSerializer writes and reads instead of the member name. Enums
 * without XmlEnum, such as EInputType and EResidualOrders, use their member names as text. Some
 * enums carry explicit integer values equal to the quantity they name, so a cast to int yields
 * that count or span. The others number their members from 0 in listed order, so their first
 * member is the default value of an unset field.
 */
using System.Xml.Serialization;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Members are numbered 0 to 175 in listed order, and the text roughly doubles every 12
    /// members: Freq_1_03 is ordinal 0 with text "1.03", and Freq_2_05 is ordinal 12 with text
    /// "2.05". Moving a step up or down is therefore an ordinal plus or minus one, and inserting or
    /// removing a member shifts every later ordinal.
    /// </summary>
    public enum ECpb6CenterFrequency
    {
        [XmlEnum("1.03")]
        Freq_1_03,
        [XmlEnum("1.09")]
        Freq_1_09,
        [XmlEnum("1.16")]
        Freq_1_16,
        /*1-12*/
        [XmlEnum("1.22")]
        Freq_1_22,
        [XmlEnum("1.30")]
        Freq_1_30,
        [XmlEnum("1.37")]
        Freq_1_37,
        [XmlEnum("1.45")]
        Freq_1_45,
        [XmlEnum("1.54")]
        Freq_1_54,
        [XmlEnum("1.63")]
        Freq_1_63,
        [XmlEnum("1.73")]
        Freq_1_73,
        [XmlEnum("1.83")]
        Freq_1_83,
        [XmlEnum("1.94")]
        Freq_1_94,
        [XmlEnum("2.05")]
        Freq_2_05,
        [XmlEnum("2.18")]
        Freq_2_18,
        [XmlEnum("2.30")]
        Freq_2_30,
        [XmlEnum("2.44")]
        Freq_2_44,
        [XmlEnum("2.59")]
        Freq_2_59,
        [XmlEnum("2.74")]
        Freq_2_74,
        [XmlEnum("2.90")]
        Freq_2_90,
        [XmlEnum("3.07")]
        Freq_3_07,
        [XmlEnum("3.25")]
        Freq_3_25,
        [XmlEnum("3.45")]
        Freq_3_45,
        [XmlEnum("3.65")]
        Freq_3_65,
        [XmlEnum("3.87")]
        Freq_3_87,
        [XmlEnum("4.10")]
        Freq_4_10,
        [XmlEnum("4.35")]
        Freq_4_35,
        [XmlEnum("4.60")]
        Freq_4_60,
        [XmlEnum("4.87")]
        Freq_4_87,
        [XmlEnum("5.15")]
        Freq_5_15,
        [XmlEnum("5.45")]
        Freq_5_45,
        [XmlEnum("5.80")]
        Freq_5_80,
        [XmlEnum("6.13")]
        Freq_6_13,
        [XmlEnum("6.50")]
        Freq_6_50,
        [XmlEnum("6.88")]
        Freq_6_88,
        [XmlEnum("7.30")]
        Freq_7_30,
        [XmlEnum("7.70")]
        Freq_7_70,
        [XmlEnum("8.18")]
        Freq_8_18,
        [XmlEnum("8.65")]
        Freq_8_65,
        [XmlEnum("9.15")]
        Freq_9_15,
        [XmlEnum("9.70")]
        Freq_9_70,
        /// <summary>
        /// From here the member names keep one decimal while the XML text keeps two, so Freq_10_3
        /// is written as "10.30". The member name can't be turned into the XML text by swapping the
        /// underscore for a point.
        /// </summary>
        [XmlEnum("10.30")]
        Freq_10_3,
        [XmlEnum("10.90")]
        Freq_10_9,
        [XmlEnum("11.60")]
        Freq_11_6,
        [XmlEnum("12.20")]
        Freq_12_2,
        [XmlEnum("13.00")]
        Freq_13_0,
        [XmlEnum("13.70")]
        Freq_13_7,
        [XmlEnum("14.50")]
        Freq_14_5,
        [XmlEnum("15.40")]
        Freq_15_4,
        [XmlEnum("16.30")]
        Freq_16_3,
        [XmlEnum("17.30")]
        Freq_17_3,
        [XmlEnum("18.30")]
        Freq_18_3,
        [XmlEnum("19.40")]
        Freq_19_4,
        [XmlEnum("20.50")]
        Freq_20_5,
        [XmlEnum("21.80")]
        Freq_21_8,
        [XmlEnum("23.00")]
        Freq_23_0,
        [XmlEnum("24.40")]
        Freq_24_4,
        [XmlEnum("25.90")]
        Freq_25_9,
        [XmlEnum("27.40")]
        Freq_27_4,
        [XmlEnum("29.00")]
        Freq_29_0,
        [XmlEnum("30.70")]
        Freq_30_7,
        [XmlEnum("32.50")]
        Freq_32_5,
        [XmlEnum("34.50")]
        Freq_34_5,
        [XmlEnum("36.50")]
        Freq_36_5,
        [XmlEnum("38.70")]
        Freq_38_7,
        [XmlEnum("41.00")]
        Freq_41_0,
        [XmlEnum("43.50")]
        Freq_43_5,
        [XmlEnum("46.00")]
        Freq_46_0,
        [XmlEnum("48.70")]
        Freq_48_7,
        [XmlEnum("51.50")]
        Freq_51_5,
        [XmlEnum("54.50")]
        Freq_54_5,
        [XmlEnum("58.00")]
        Freq_58_0,
        [XmlEnum("61.30")]
        Freq_61_3,
        [XmlEnum("65.00")]
        Freq_65_0,
        [XmlEnum("68.80")]
        Freq_68_8,
        [XmlEnum("73.00")]
        Freq_73_0,
        [XmlEnum("77.00")]
        Freq_77_0,
        [XmlEnum("81.80")]
        Freq_81_8,
        [XmlEnum("86.50")]
        Freq_86_5,
        [XmlEnum("91.50")]
        Freq_91_5,
        [XmlEnum("97.00")]
        Freq_97_0,
        /// <summary>
        /// From this member upward the XML text has no decimal point: "103", not "103.00". Code
        /// that reads the text must accept both forms.
        /// </summary>
        [XmlEnum("103")]
        Freq_103,
        [XmlEnum("109")]
        Freq_109,
        [XmlEnum("116")]
        Freq_116,
        [XmlEnum("122")]
        Freq_122,
        [XmlEnum("130")]
        Freq_130,
        [XmlEnum("137")]
        Freq_137,
        [XmlEnum("145")]
        Freq_145,
        [XmlEnum("154")]
        Freq_154,
        [XmlEnum("163")]
        Freq_163,
        [XmlEnum("173")]
        Freq_173,
        [XmlEnum("183")]
        Freq_183,
        [XmlEnum("194")]
        Freq_194,
        [XmlEnum("205")]
        Freq_205,
        [XmlEnum("218")]
        Freq_218,
        [XmlEnum("230")]
        Freq_230,
        [XmlEnum("244")]
        Freq_244,
        [XmlEnum("259")]
        Freq_259,
        [XmlEnum("274")]
        Freq_274,
        [XmlEnum("290")]
        Freq_290,
        [XmlEnum("307")]
        Freq_307,
        [XmlEnum("325")]
        Freq_325,
        [XmlEnum("345")]
        Freq_345,
        [XmlEnum("365")]
        Freq_365,
        [XmlEnum("387")]
        Freq_387,
        [XmlEnum("410")]
        Freq_410,
        [XmlEnum("435")]
        Freq_435,
        [XmlEnum("460")]
        Freq_460,
        [XmlEnum("487")]
        Freq_487,
        [XmlEnum("515")]
        Freq_515,
        [XmlEnum("545")]
        Freq_545,
        [XmlEnum("580")]
        Freq_580,
        [XmlEnum("613")]
        Freq_613,
        [XmlEnum("650")]
        Freq_650,
        [XmlEnum("688")]
        Freq_688,
        [XmlEnum("730")]
        Freq_730,
        [XmlEnum("770")]
        Freq_770,
        [XmlEnum("818")]
        Freq_818,
        [XmlEnum("865")]
        Freq_865,
        [XmlEnum("915")]
        Freq_915,
        [XmlEnum("970")]
        Freq_970,
        [XmlEnum("1030")]
        Freq_1030,
        [XmlEnum("1090")]
        Freq_1090,
        [XmlEnum("1160")]
        Freq_1160,
        [XmlEnum("1220")]
        Freq_1220,
        [XmlEnum("1300")]
        Freq_1300,
        [XmlEnum("1370")]
        Freq_1370,
        [XmlEnum("1450")]
        Freq_1450,
        [XmlEnum("1540")]
        Freq_1540,
        [XmlEnum("1630")]
        Freq_1630,
        [XmlEnum("1730")]
        Freq_1730,
        [XmlEnum("1830")]
        Freq_1830,
        [XmlEnum("1940")]
        Freq_1940,
        [XmlEnum("2050")]
        Freq_2050,
        [XmlEnum("2180")]
        Freq_2180,
        [XmlEnum("2300")]
        Freq_2300,
        [XmlEnum("2440")]
        Freq_2440,
        [XmlEnum("2590")]
        Freq_2590,
        [XmlEnum("2740")]
        Freq_2740,
        [XmlEnum("2900")]
        Freq_2900,
        [XmlEnum("3070")]
        Freq_3070,
        [XmlEnum("3250")]
        Freq_3250,
        [XmlEnum("3450")]
        Freq_3450,
        [XmlEnum("3650")]
        Freq_3650,
        [XmlEnum("3870")]
        Freq_3870,
        [XmlEnum("4100")]
        Freq_4100,
        [XmlEnum("4350")]
        Freq_4350,
        [XmlEnum("4600")]
        Freq_4600,
        [XmlEnum("4870")]
        Freq_4870,
        [XmlEnum("5150")]
        Freq_5150,
        [XmlEnum("5450")]
        Freq_5450,
        [XmlEnum("5800")]
        Freq_5800,
        [XmlEnum("6130")]
        Freq_6130,
        [XmlEnum("6500")]
        Freq_6500,
        [XmlEnum("6880")]
        Freq_6880,
        [XmlEnum("7300")]
        Freq_7300,
        [XmlEnum("7700")]
        Freq_7700,
        [XmlEnum("8180")]
        Freq_8180,
        [XmlEnum("8650")]
        Freq_8650,
        [XmlEnum("9150")]
        Freq_9150,
        [XmlEnum("9700")]
        Freq_9700,
        [XmlEnum("10300")]
        Freq_10300,
        [XmlEnum("10900")]
        Freq_10900,
        [XmlEnum("11600")]
        Freq_11600,
        [XmlEnum("12200")]
        Freq_12200,
        [XmlEnum("13000")]
        Freq_13000,
        [XmlEnum("13700")]
        Freq_13700,
        [XmlEnum("14500")]
        Freq_14500,
        [XmlEnum("15400")]
        Freq_15400,
        [XmlEnum("16300")]
        Freq_16300,
        [XmlEnum("17300")]
        Freq_17300,
        [XmlEnum("18300")]
        Freq_18300,
        [XmlEnum("19400")]
        Freq_19400,
        [XmlEnum("20500")]
        Freq_20500,
        [XmlEnum("21800")]
        Freq_21800,
        [XmlEnum("23000")]
        Freq_23000,
        /// <summary>
        /// Last member, ordinal 175. The text runs from "1.03" up to "24400".
        /// </summary>
        [XmlEnum("24400")]
        Freq_24400
    };

    /// <summary>
    /// Has 14 members, ordinals 0 to 13, whose text roughly doubles from one member to the next:
    /// "2.00", "4.00", and so on up to "16000". The listed values are not exact doublings, for
    /// example "31.50" follows "16.00" and "63.00" follows it. Freq_16 carries no decimal in its
    /// name but is written as "16.00".
    /// </summary>
    public enum ECpb70CenterFrequency
    {
        [XmlEnum("2.00")]
        Freq_2_0,
        /*Octave*/
        [XmlEnum("4.00")]
        Freq_4_0,
        [XmlEnum("8.00")]
        Freq_8_0,
        [XmlEnum("16.00")]
        Freq_16,
        [XmlEnum("31.50")]
        Freq_31_5,
        [XmlEnum("63.00")]
        Freq_63_0,
        [XmlEnum("125")]
        Freq_125,
        [XmlEnum("250")]
        Freq_250,
        [XmlEnum("500")]
        Freq_500,
        [XmlEnum("1000")]
        Freq_1000,
        [XmlEnum("2000")]
        Freq_2000,
        [XmlEnum("4000")]
        Freq_4000,
        [XmlEnum("8000")]
        Freq_8000,
        [XmlEnum("16000")]
        Freq_16000
    }

    /// <summary>
    /// Several XML strings differ from the member names, for example PeakPeak is written
    /// "Peak-Peak" and MaxXYrms is written "Max_X_Y_rms". Enum.Parse on the XML text would
    /// therefore not match these members, so read them through XmlSerializer.
    /// </summary>
    public enum EDetectorType
    {
        [XmlEnum("RMS")]
        RMS,
        [XmlEnum("Peak")]
        Peak,
        [XmlEnum("Peak-Peak")]
        PeakPeak,
        [XmlEnum("Smax")]
        Smax,
        [XmlEnum("Max_X_Y_rms")]
        MaxXYrms,
        [XmlEnum("Max_X_Y_Pk")]
        MaxXYPk,
        [XmlEnum("Max_X_Y_PP")]
        MaxXYPP,
        [XmlEnum("Min")]
        Min,
        [XmlEnum("Max")]
        Max,
        [XmlEnum("AbsMax")]
        AbsMax
    }

    /// <summary>
    /// Each value is the sample count it names, a power of two from 512 (2^9) to 16384 (2^14), so
    /// (int)Item4096 is 4096. No member has the value 0, so default(EDutNumberOfTimesamples) is not
    /// a listed member and has no XML text.
    /// </summary>
    public enum EDutNumberOfTimesamples
    {
        [XmlEnum("512")]
        Item512 = 512,
        [XmlEnum("1024")]
        Item1024 = 1024,
        [XmlEnum("2048")]
        Item2048 = 2048,
        [XmlEnum("4096")]
        Item4096 = 4096,
        [XmlEnum("8192")]
        Item8192 = 8192,
        [XmlEnum("16384")]
        Item16384 = 16384
    }

    /// <summary>
    /// Each value equals the span it names. The values follow a 1, 2, 5 pattern from 10 to 20000,
    /// and 25000 is added as the largest span. As with the sample counts, the default value 0 is
    /// not a member.
    /// </summary>
    public enum EFrequencySpan
    {
        [XmlEnum("10")]
        Span_10 = 10,
        [XmlEnum("20")]
        Span_20 = 20,
        [XmlEnum("50")]
        Span_50 = 50,
        [XmlEnum("100")]
        Span_100 = 100,
        [XmlEnum("200")]
        Span_200 = 200,
        [XmlEnum("500")]
        Span_500 = 500,
        [XmlEnum("1000")]
        Span_1000 = 1000,
        [XmlEnum("2000")]
        Span_2000 = 2000,
        [XmlEnum("5000")]
        Span_5000 = 5000,
        [XmlEnum("10000")]
        Span_10000 = 10000,
        [XmlEnum("20000")]
        Span_20000 = 20000,
        [XmlEnum("25000")]
        Span_25000 = 25000
    }
    
    /// <summary>
    /// The member ACDC is written with a slash, as "AC/DC". AC is ordinal 0, so AC is the default.
    /// </summary>
    public enum EInputCoupling
    {
        [XmlEnum("AC")]
        AC,
        [XmlEnum("AC/DC")]
        ACDC
    }

    /// <summary>
    /// No XmlEnum attributes here, so the XML text is the member name itself: "OPC", "Fast" or
    /// "Sample". Renaming a member therefore changes the stored text.
    /// </summary>
    public enum EInputType
    {
        OPC,
        Fast,
        Sample    
    }

    /// <summary>
    /// Has 15 members, ordinals 0 to 14, with text from "708" to "17800". The same strings appear
    /// in EUpperEnvelopeFrequency but one ordinal later. For example, Freq_891 is ordinal 1 here
    /// and ordinal 0 there. A cast through int between the two enums therefore does not keep the
    /// frequency, and converting by text does.
    /// </summary>
    public enum ELowerEnvelopeFrequency
    {
        /*1 3 rd*/
        [XmlEnum("708")]
        Freq_708,
        [XmlEnum("891")]
        Freq_891,
        [XmlEnum("1120")]
        Freq_1120,
        [XmlEnum("1410")]
        Freq_1410,
        [XmlEnum("1780")]
        Freq_1780,
        [XmlEnum("2240")]
        Freq_2240,
        [XmlEnum("2820")]
        Freq_2820,
        [XmlEnum("3550")]
        Freq_3550,
        [XmlEnum("4470")]
        Freq_4470,
        [XmlEnum("5620")]
        Freq_5620,
        [XmlEnum("7080")]
        Freq_7080,
        [XmlEnum("8910")]
        Freq_8910,
        [XmlEnum("11200")]
        Freq_11200,
        [XmlEnum("14100")]
        Freq_14100,
        [XmlEnum("17800")]
        Freq_17800
    };

    /// <summary>
    /// Each value is the line count it names, doubling from 50 to 6400, so (int)Lines_800 is 800.
    /// </summary>
    public enum ENumberOfLines
    {
        [XmlEnum("50")]
        Lines_50 = 50,
        [XmlEnum("100")]
        Lines_100 = 100,
        [XmlEnum("200")]
        Lines_200 = 200,
        [XmlEnum("400")]
        Lines_400 = 400,
        [XmlEnum("800")]
        Lines_800 = 800,
        [XmlEnum("1600")]
        Lines_1600 = 1600,
        [XmlEnum("3200")]
        Lines_3200 = 3200,
        [XmlEnum("6400")]
        Lines_6400 = 6400
    };

    /// <summary>
    /// Uses the same member names and values as EFrequencySpan up to 1000 but is a separate type,
    /// so converting between them needs a cast through int. Values such as 2000 and above have no
    /// member here.
    /// </summary>
    public enum EOrderSpan
    {
        [XmlEnum("10")]
        Span_10 = 10,
        [XmlEnum("20")]
        Span_20 = 20,
        [XmlEnum("50")]
        Span_50 = 50,
        [XmlEnum("100")]
        Span_100 = 100,
        [XmlEnum("200")]
        Span_200 = 200,
        [XmlEnum("500")]
        Span_500 = 500,
        [XmlEnum("1000")]
        Span_1000 = 1000
    }

    /// <summary>
    /// Without XmlEnum, the members are stored as "Res" and "Over". Res is ordinal 0, so Res is the
    /// default.
    /// </summary>
    public enum EResidualOrders
    {
        Res,
        Over
    };


    /// <summary>
    /// Unknown is ordinal 0, so an unset field is Unknown, and it is written as "-". The other two
    /// members are written in lower case as "cw" and "ccw".
    /// </summary>
    public enum ERotDirection
    {
        [XmlEnum("-")]
        Unknown,
        [XmlEnum("cw")]
        ClockWise,
        [XmlEnum("ccw")]
        CounterClockWise
    }

    /// <summary>
    /// Has the same members and integer values as EDutNumberOfTimesamples but is a distinct type,
    /// so (ETfNumberOfTimesamples)(int)x converts one to the other without losing the count.
    /// </summary>
    public enum ETfNumberOfTimesamples
    {
        [XmlEnum("512")]
        Item512 = 512,
        [XmlEnum("1024")]
        Item1024 = 1024,
        [XmlEnum("2048")]
        Item2048 = 2048,
        [XmlEnum("4096")]
        Item4096 = 4096,
        [XmlEnum("8192")]
        Item8192 = 8192,
        [XmlEnum("16384")]
        Item16384 = 16384
    }

    /// <summary>
    /// Has a single member, value 0, written with a space as "Free Run". Every field of this type
    /// therefore holds FreeRun unless an unlisted integer is cast into it.
    /// </summary>
    public enum ETrigger
    {
        [XmlEnum("Free Run")]
        FreeRun
    }

    /// <summary>
    /// Has 15 members, ordinals 0 to 14, from "891" to "22400". Each of these ordinals names the
    /// next value above the EUpperEnvelopeFrequency's lower counterpart at the same ordinal in
    /// ELowerEnvelopeFrequency: ordinal 0 is "891" here and "708" there.
    /// </summary>
    public enum EUpperEnvelopeFrequency
    {
        /*1 3 rd*/
        [XmlEnum("891")]
        Freq_891,
        [XmlEnum("1120")]
        Freq_1120,
        [XmlEnum("1410")]
        Freq_1410,
        [XmlEnum("1780")]
        Freq_1780,
        [XmlEnum("2240")]
        Freq_2240,
        [XmlEnum("2820")]
        Freq_2820,
        [XmlEnum("3550")]
        Freq_3550,
        [XmlEnum("4470")]
        Freq_4470,
        [XmlEnum("5620")]
        Freq_5620,
        [XmlEnum("7080")]
        Freq_7080,
        [XmlEnum("8910")]
        Freq_8910,
        [XmlEnum("11200")]
        Freq_11200,
        [XmlEnum("14100")]
        Freq_14100,
        [XmlEnum("17800")]
        Freq_17800,
        /// <summary>
        /// Highest member, ordinal 14. Its text "22400" has no counterpart in
        /// ELowerEnvelopeFrequency.
        /// </summary>
        [XmlEnum("22400")]
        Freq_22400
    };
}
