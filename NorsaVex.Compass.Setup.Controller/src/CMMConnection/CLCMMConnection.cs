/*
 * Runs a CLCMMHandler over a fresh CLCMMConfig, then either saves the resulting XML to a file or
 * returns it as a string. Each run keeps the errors it recorded for ErrorCount and ErrorList.
 */
using System.Collections;
using System.Windows.Forms;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    public class CLCMMConnection
    {
        protected ArrayList _ErrorList;

        public int OutputCMMConfig(CLCMM cmm, string configFileName)
        {
            _ErrorList = null;

            CLCMMConfig config = new CLCMMConfig();
            config.OpenStream();

            CLCMMHandler handler = new CLCMMHandler(cmm);
            handler.OutputCMM(config);

            // The file is written even when errors were recorded; the returned count tells the
            // caller.
            config.WriteToFile(configFileName);
            config.CloseStream();

            _ErrorList = config.ErrorList;
            return config.ErrorCount;
        }

        public string GetCMMConfig(CLCMM cmm)
        {
            string config = null;
            _ErrorList = null;

            CLCMMConfig cmmConfig = new CLCMMConfig();
            cmmConfig.OpenStream();

            CLCMMHandler handler = new CLCMMHandler(cmm);
            handler.OutputCMM(cmmConfig);

            // Any recorded error makes this return null instead of the XML.
            if (cmmConfig.ErrorCount == 0)
            {
                config = cmmConfig.GetAsString();
            }

            cmmConfig.CloseStream();

            _ErrorList = cmmConfig.ErrorList;
            return config;
        }

        /// <summary>
        /// Valid only after an output call, since _ErrorList is null before then.
        /// </summary>
        public int ErrorCount
        {
            get { return _ErrorList.Count; }
        }

        public string[] ErrorList
        {
            get
            {
                // An empty list yields null rather than an empty array.
                if (_ErrorList.Count == 0) return null;

                return _ErrorList.ToArray(typeof(string)) as string[];
            }
        }
    }
}
