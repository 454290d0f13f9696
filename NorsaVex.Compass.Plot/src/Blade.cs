/*
 * Blade adds nothing to Profile except a private symbols list, so it uses Profile's setup, data
 * loading and pole-point labelling as they stand.
 */
using System.Collections.Generic;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms;
using ChartFX.WinForms.DataProviders;

namespace NorsaVex.Compass.Plot
{
    public class Blade : Profile
    {
        #region Constructors

        public Blade(Chart chart, PlotModel settings)
            : base(chart, settings)
        {            
        }

        #endregion Constructors

        #region Fields

        private List<string> symbols;

        #endregion Fields
    }   
}
