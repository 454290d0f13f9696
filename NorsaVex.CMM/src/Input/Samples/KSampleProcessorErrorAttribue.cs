using System;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.Samples
{
    /// <summary>
    /// Attaches an EValueCode to the member it marks.
    /// </summary>
    public class KSampleProcessorErrorAttribue : Attribute
    {
        private readonly EValueCode _ValueCode;

        public KSampleProcessorErrorAttribue(EValueCode vc)
        {
            _ValueCode = vc;
        }

        public EValueCode ValueCode
        {
            get { return _ValueCode; }
        }

        /// <summary>
        /// Name of the error code, the same in EValueCode and EErrorCode.
        /// </summary>
        public string ErrorCodeIdentifier
        {
            get { return _ValueCode.ToString(); }
        }
    }
}
