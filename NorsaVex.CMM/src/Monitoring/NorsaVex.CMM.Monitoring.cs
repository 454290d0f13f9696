/*
 * Marks a register as primary or normal; Primary is zero.
 */
namespace NorsaVex.CMM.Monitoring {
    using System.Xml.Serialization;

    public enum ERegisterKind {
        Primary,
        Normal
    }
}
