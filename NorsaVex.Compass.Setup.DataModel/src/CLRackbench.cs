using System;
using System.Text.RegularExpressions;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// CLRackbench is a unique version number that can be interpreted in various ways.
    /// Currently, it can be compared to other versions (e.g. in the database) to detect incompatibilities.
    /// </summary>
    public class CLRackbench
    {
        /// <summary>
        /// Takes the first two digit runs joined by '.' or '_' as major and minor; "v3_12abc" gives
        /// 3 and 12. Text before them is skipped lazily.
        /// </summary>
        static Regex regex = new Regex(@"^.*?([0-9]+)[._]([0-9]+).*$", RegexOptions.Compiled);
        private string _Value;
        private int _Major;
        private int _Minor;
        private bool _Valid;

        /// <summary>
        /// Default ctor
        /// </summary>
        public CLRackbench()
        {
        }

        /// <summary>
        /// Ctor with string value
        /// </summary>
        /// <param name="version">string value</param>
        public CLRackbench(string version)
        {
            this.Value = version;
        }

        /// <summary>
        /// Value is only a string, but it can be interpreted to get major and minor version values
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;
            }

            set 
            {
                // Parsing runs only on a real change; a null value is matched as an empty string
                // and leaves the version invalid.
                if (value != _Value)
                {
                    // Fields are reset first, so a string that fails to match leaves 0.0 and
                    // IsValid false.
                    _Major = 0;
                    _Minor = 0;
                    _Valid = false;
                    _Value = value;

                    Match m = regex.Match(value ?? string.Empty);

                    if (m.Success && (m.Groups.Count >= 3))
                    {
                        // Digit runs longer than int range make Convert.ToInt32 throw an
                        // OverflowException.
                        _Major = Convert.ToInt32(m.Groups[1].ToString());
                        _Minor = Convert.ToInt32(m.Groups[2].ToString());
                        _Valid = true;
                    }
                }
            }
        }

        /// <summary>
        /// Valid flag indicates if value could be interpreted.
        /// </summary>
        public bool IsValid
        {
            get { return _Valid; }
        }

        /// <summary>
        /// Check if this version is older or equal than reference version
        /// </summary>
        /// <param name="other">reference version</param>
        /// <returns>comparison result</returns>
        public bool IsLowerEqual(CLRackbench other)
        {
            // If one of both versions is invalid, the comparison will return true (equal)!
            if (!this.IsValid)
                return true;
            // Either side being invalid counts as a match, so a version that cannot be parsed
            // never blocks the check.
            if (!other.IsValid)
                return true;

            // Compare major version...
            if (this._Major > other._Major)
                return false;
            if (this._Major == other._Major)
            {
                // Same major version; compare minor version!
                if (this._Minor > other._Minor)
                    return false;
            }
            // Reached when major is lower, or major is equal and minor is not higher.
            return true;
        }

        /// <summary>
        /// Check if this version is newer or equal than reference version
        /// </summary>
        /// <param name="other">reference version</param>
        /// <returns>comparison result</returns>
        public bool IsHigherEqual(CLRackbench other)
        {
            // If one of both versions is invalid, the comparison will return true (equal)!
            if (!this.IsValid)
                return true;
            if (!other.IsValid)
                return true;

            // Compare major version...
            if (this._Major < other._Major)
                return false;
            if (this._Major == other._Major)
            {
                // Same major version; compare minor version!
                if (this._Minor < other._Minor)
                    return false;
            }
            // Reached when major is higher, or major is equal and minor is not lower.
            return true;
        }

        /// <summary>
        /// Check if this version equals reference version
        /// </summary>
        /// <param name="other">reference version</param>
        /// <returns>comparison result</returns>
        public bool IsEqual(CLRackbench other)
        {
            // If both versions are invalid, the comparison will return true!
            if (!this.IsValid && !other.IsValid)
                return true;
            
            // Compare major version...
            if (this._Major != other._Major)
                return false;
            
            // Same major version; compare minor version!
            if (this._Minor != other._Minor)
                return false;

            // With only one side invalid, its 0.0 is compared, so an invalid version equals a
            // valid "0.0".
            return true;
        }

        /// <summary>
        /// Check if this version is newer than reference version
        /// </summary>
        /// <param name="other">reference version</param>
        /// <returns>comparison result</returns>
        public bool IsHigher(CLRackbench other)
        {
            // If this version is invalid, the comparison will return true (equal)!
            if (!this.IsValid)
                return true;
            // If other version is invalid, the comparison will return true (equal)!
            if (!other.IsValid)
                return true;

            // Compare major version...
            if (this._Major > other._Major)
                return true;

            // Same major version; compare minor version!
            if (this._Major == other._Major && this._Minor > other._Minor)
                return true;

            // Unlike the other comparisons, equal versions return false here, but invalid ones
            // still return true.
            return false;
        }

        /// <summary>
        /// Copy version from source
        /// </summary>
        /// <param name="source">source data</param>
        public void CopyFrom(CLRackbench source)
        {
            // Goes through the Value setter, so major, minor and IsValid are parsed again from the
            // copied string.
            this.Value = source.Value;
        }

        /// <summary>
        /// converts the interpreted version to a comparable string.
        /// Should be used only for test purposes as there is no possibility to restore the original value!
        /// </summary>
        /// <returns>comparable string for test purposes</returns>
        public override string ToString()
        {
            // Any prefix, suffix and separator of the original text are lost: "v3_12abc" prints as
            // "3.12".
            return string.Format("{0}.{1}", this._Major, this._Minor);
        }
    }
}
