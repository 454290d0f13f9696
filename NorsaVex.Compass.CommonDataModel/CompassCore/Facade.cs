/*
 * Holds a server version of three numbers, set only in the constructor, with value equality. Two
 * CvmVersionBase instances with the same numbers are equal whichever subclass they are.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>A version of the backend (CVM) server; versions are equal when their three numbers are.</summary>
    public abstract class CvmVersionBase : IEquatable<CvmVersionBase>
    {
        protected CvmVersionBase(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Build { get; private set; }

        public bool Equals(CvmVersionBase other)
        {
            // The == operator is not overloaded, so comparing two versions with == still compares
            // references; use Equals to compare them.
            return other != null && other.Major == Major && other.Minor == Minor && other.Build == Build;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CvmVersionBase);
        }

        public override int GetHashCode()
        {
            // * binds tighter than ^, so version 1.2.3 gives (397 ^ 2) * 397 ^ 3 = 399 * 397 ^ 3 =
            // 158403 ^ 3 = 158400.
            return (Major * 397 ^ Minor) * 397 ^ Build;
        }

        public override string ToString()
        {
            // Gives the dotted form, such as 1.2.3.
            return Major + "." + Minor + "." + Build;
        }
    }

    public class CvmVersion : CvmVersionBase
    {
        public CvmVersion(int major, int minor, int build) : base(major, minor, build)
        {
        }
    }
}
