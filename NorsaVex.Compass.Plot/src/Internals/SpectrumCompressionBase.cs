/*
 * Serves as the base for classes that reduce a list of spectra to one spectrum. It stores the list
 * and the from..to window, and gives subclasses a shared point list and wrapper that their Data
 * getters refill and return. IsValidSpectrum tells whether any spectrum falls inside the window.
 */
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;

namespace NorsaVex.Compass.Plot.Internals
{
    abstract class SpectrumCompressionBase
    {
        protected IScalarDataList spectra;

        protected ArrayList list = new ArrayList();
        /// <summary>
        /// There is one wrapper per instance, so every Data read by a subclass returns this same
        /// object.
        /// </summary>
        protected ScalarDataWrapper data = new ScalarDataWrapper(null);

        /// <summary>
        /// Window bounds in Unix time, compared inclusively with each spectrum's timestamp.
        /// </summary>
        protected double from, to;

        public SpectrumCompressionBase(
            double from,
            double to,
            IScalarDataList spectra)
        {
            this.spectra = spectra;
            this.from = from;
            this.to = to;
        }

        public abstract IScalarData Data { get; }

        public bool IsValidSpectrum
        {
            get
            {

                // Returns true at the first spectrum inside the window, and false for a null list,
                // an empty list or no match. Each spectrum checked is logged at debug level
                // together with the window bounds.
                if (spectra != null && spectra.Count > 0)
                {
                    foreach (IScalarData spectrum in spectra)
                    {
                        log.Debug("Zeitstempel Spektrum: " +
                                  spectrum.TimeStamp);
                        log.Debug("Zeitstempel Settings from: " +
                                  UnixTime.ToDateTime(from));
                        log.Debug("Zeitstempel Settings to: " +
                                  UnixTime.ToDateTime(to));
                        if (
                            (UnixTime.FromDateTime(spectrum.TimeStamp) >= from) &&
                            (UnixTime.FromDateTime(spectrum.TimeStamp) <= to))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
        }
        private static readonly ILog log =
            LogManager.GetLogger(typeof (SpectrumCompressionBase));
    }
}
