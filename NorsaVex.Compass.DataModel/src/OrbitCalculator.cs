/*
 * Builds orbit plots, as 1024-point X and Y trajectories packed into a Dut, from first- and
 * second-harmonic amplitudes and phases. In one path, InsertData stores a tacho point, the
 * detector types and scalar points keyed by HarmoType. GetHarmonic then synthesizes the orbit from
 * their latest values, but only when IsAvailable confirms the points for the order are present. In
 * the other path, GetFilteredDut extracts amplitudes and phases from raw sample lists via
 * GetAmplitudePhase and ExtractedHamonic, then synthesizes from those. GetEmptyDut returns the
 * same shape filled with the invalid-value marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass {
	/// <summary>
	/// Responsible for handling orbit harmonics
	/// </summary>
	public class OrbitCalculator : IOrbitCalculator {

		#region Declarations

		private static readonly ILog log = LogManager.GetLogger(typeof(OrbitCalculator));

		/// <summary>
		/// Only Xa1 through Yp2 are used as keys by this class; a for amplitude, p for phase, 1 and
		/// 2 for the harmonic order.
		/// </summary>
		public enum HarmoType {
			Xa1,
			Xp1,
			Xa2,
			Xp2,
			Ya1,
			Yp1,
			Ya2,
			Yp2,
			// Names the plots (010) use.
			NX1FirstHarmo = 1000,
			NX2FirstHarmo = 1001,
			PHIN1FirstHarmo = 1002,
			PHIN2FirstHarmo = 1003,
			PHIX1FirstHarmo = 1004,
			PHIX2FirstHarmo = 1005,
			X1FirstHarmo = 1006,
			X2FirstHarmo = 1007,
		}

		/// <summary>
		/// Latest points from InsertData; a key missing from a later call leaves the earlier point
		/// in place.
		/// </summary>
		private IScalarPoint xa1;
		private IScalarPoint xp1;
		private IScalarPoint xa2;
		private IScalarPoint xp2;
		private IScalarPoint ya1;
		private IScalarPoint yp1;
		private IScalarPoint ya2;
		private IScalarPoint yp2;
		private IScalarPoint tacho;
		private Detector detectorX;
		private Detector detectorY;

		#endregion

		#region IOrbitCalculator

		/// <summary>
		/// Detectors and tacho are always replaced, while each harmonic point is replaced only when
		/// its key is present.
		/// </summary>
		public void InsertData(IScalarPoint tach, Dictionary<HarmoType, IScalarPoint> vals,
						Detector detX, Detector detY) {
			detectorX = detX;
			detectorY = detY;
			if (vals.ContainsKey(HarmoType.Xa1)) xa1 = vals[HarmoType.Xa1];
			if (vals.ContainsKey(HarmoType.Xp1)) xp1 = vals[HarmoType.Xp1];
			if (vals.ContainsKey(HarmoType.Xa2)) xa2 = vals[HarmoType.Xa2];
			if (vals.ContainsKey(HarmoType.Xp2)) xp2 = vals[HarmoType.Xp2];
			if (vals.ContainsKey(HarmoType.Ya1)) ya1 = vals[HarmoType.Ya1];
			if (vals.ContainsKey(HarmoType.Yp1)) yp1 = vals[HarmoType.Yp1];
			if (vals.ContainsKey(HarmoType.Ya2)) ya2 = vals[HarmoType.Ya2];
			if (vals.ContainsKey(HarmoType.Yp2)) yp2 = vals[HarmoType.Yp2];
			tacho = tach;
		}

		public Dut GetHarmonic(int order) {
			// Unless order is 1 or 2 and the needed points exist, a default-constructed Dut is
			// returned; tacho is then known to be non-null for the lines below.
			if (!IsAvailable(order)) return new Dut(); // empty dut
			// calculate
			var ret = new Dut {
				Speed = tacho.YLast.Value,
				Time = tacho.X,
				timeSpan = 1,
				Tracking = true,
				triggerDelay = 0,
				triggerValue = analyzerTriggerEnum.Free,
				X = new float[1024],
				Y = new float[1024]
			};
			// order 1 first
			float xp1V = (order == 1 || order == 2) && VerifValidData(xp1) ? (float)(xp1.YLast.Value * Math.PI / 180.0) : 0;
			// Phases go from degrees to radians and amplitudes are scaled by DetectorFactor. An
			// invalid point contributes 0, so for example xa1 = 10 with an Absolute detector gives
			// 14.14.
			float xa1V = (order == 1 || order == 2) && VerifValidData(xa1) ? xa1.YLast.Value * DetectorFactor(detectorX) : 0;
			float yp1V = (order == 1 || order == 2) && VerifValidData(yp1) ? (float)(yp1.YLast.Value * Math.PI / 180.0) : 0;
			float ya1V = (order == 1 || order == 2) && VerifValidData(ya1) ? ya1.YLast.Value * DetectorFactor(detectorY) : 0;
			// order 2 now
			float xp2V = order == 2 && VerifValidData(xp2) ? (float)(xp2.YLast.Value * Math.PI / 180.0) : 0;
			// Second-order terms are nonzero only for order 2, so an order 1 plot is the pure
			// first harmonic.
			float xa2V = order == 2 && VerifValidData(xa2) ? xa2.YLast.Value * DetectorFactor(detectorX) : 0;
			float yp2V = order == 2 && VerifValidData(yp2) ? (float)(yp2.YLast.Value * Math.PI / 180.0) : 0;
			float ya2V = order == 2 && VerifValidData(ya2) ? ya2.YLast.Value * DetectorFactor(detectorY) : 0;
			// now produce 1024 points
			for (int i = 0; i < ret.X.Length; i++) {
				// The angle covers one revolution over 1024 points, and the second harmonic runs
				// at twice that rate. The +π/2 turns sin into cos, so X[0] = xa1V·cos(xp1V) +
				// xa2V·cos(xp2V). With xa1V = 1 and xp1V = 0 alone, X[0] = 1 and X[256] ≈ 0.
				ret.X[i] = xa1V * (float)Math.Sin(2.0f * Math.PI * i / ret.X.Length + xp1V + 0.5 * Math.PI) +
				           xa2V *
				           (float)Math.Sin(2.0f * 2.0f * Math.PI * i / ret.X.Length + xp2V + 0.5 * Math.PI);
				ret.Y[i] = ya1V * (float)Math.Sin(2.0f * Math.PI * i / ret.X.Length + yp1V + 0.5 * Math.PI) +
				           ya2V *
				           (float)Math.Sin(2.0f * 2.0f * Math.PI * i / ret.X.Length + yp2V + 0.5 * Math.PI);
			}
			return ret;
		}

		/// <summary>
		/// Same 1024-point shape as GetHarmonic, but speed and every sample are the invalid marker
		/// and the time is now.
		/// </summary>
		public Dut GetEmptyDut() {
			// calculate
			var ret = new Dut {
				Speed = (float)MeasurementValue.InvalidValue,
				Time = UnixTime.FromDateTime(DateTime.Now),
				timeSpan = 1,
				Tracking = true,
				triggerDelay = 0,
				triggerValue = analyzerTriggerEnum.Free,
				X = new float[1024],
				Y = new float[1024]
			};
			for (int i = 0; i < ret.X.Length; i++) {
				ret.X[i] = (float)MeasurementValue.InvalidValue;
				ret.Y[i] = (float)MeasurementValue.InvalidValue;
			}
			return ret;
		}

		public Dut GetFilteredDut(IList listX, IList listY, float revolution, int order) {
			// Orders other than 1 and 2 yield a default-constructed Dut.
			if (order != 1 && order != 2) return new Dut(); // empty dut
			// calculate
			Dictionary<HarmoType, float> vals = GetAmplitudePhase(listX, listY, revolution);
			// get all values out
			float xa1V = 0f;
			float xp1V = 0f;
			float xa2V = 0f;
			float xp2V = 0f;
			float ya1V = 0f;
			float yp1V = 0f;
			float ya2V = 0f;
			float yp2V = 0f;
			if (vals.ContainsKey(HarmoType.Xa1)) xa1V = vals[HarmoType.Xa1];
			if (vals.ContainsKey(HarmoType.Xp1)) xp1V = vals[HarmoType.Xp1];
			if (vals.ContainsKey(HarmoType.Xa2)) xa2V = vals[HarmoType.Xa2];
			if (vals.ContainsKey(HarmoType.Xp2)) xp2V = vals[HarmoType.Xp2];
			if (vals.ContainsKey(HarmoType.Ya1)) ya1V = vals[HarmoType.Ya1];
			if (vals.ContainsKey(HarmoType.Yp1)) yp1V = vals[HarmoType.Yp1];
			if (vals.ContainsKey(HarmoType.Ya2)) ya2V = vals[HarmoType.Ya2];
			if (vals.ContainsKey(HarmoType.Yp2)) yp2V = vals[HarmoType.Yp2];
			// now produce 1024 points for each
			// apply detector factors
			// order 1 first
			var ret = new Dut {
				timeSpan = revolution,
				Tracking = true,
				triggerDelay = 0,
				triggerValue = analyzerTriggerEnum.Free,
				X = new float[1024],
				Y = new float[1024]
			};

			// order 1 first
			float xp2VA = xp1V;
			// The …2VA variables carry the first harmonic and the …1VA ones the second.
			// DetectorFactor(Detector.True) returns 1, so amplitudes stay unscaled.
			float xa2VA = order == 1 || order == 2 ? xa1V * DetectorFactor(Detector.True) : 0;
			float yp2VA = yp1V;
			float ya2VA = order == 1 || order == 2 ? ya1V * DetectorFactor(Detector.True) : 0;
			// order 2 now
			float xp1VA = order == 2 ? xp2V : 0;
			float xa1VA = order == 2 ? xa2V * DetectorFactor(Detector.True) : 0;
			float yp1VA = order == 2 ? yp2V : 0;
			float ya1VA = order == 2 ? ya2V * DetectorFactor(Detector.True) : 0;

			// Here the 1024 points span revolution turns with no π/2 shift, matching the sin basis
			// of ExtractedHamonic; with revolution = 2 the first harmonic completes two cycles
			// across the array.
			for (int i = 0; i < ret.X.Length; i++) {
				ret.X[i] = xa2VA * (float)Math.Sin(2.0f * Math.PI * i * revolution / ret.X.Length + xp2VA + 0.0 * Math.PI) +
				           xa1VA *
				           (float)Math.Sin(2.0f * 2.0f * Math.PI * i * revolution / ret.X.Length + xp1VA + 0.0 * Math.PI);
				ret.Y[i] = ya2VA * (float)Math.Sin(2.0f * Math.PI * i * revolution / ret.X.Length + yp2VA + 0.0 * Math.PI) +
				           ya1VA *
				           (float)Math.Sin(2.0f * 2.0f * Math.PI * i * revolution / ret.X.Length + yp1VA + 0.0 * Math.PI);
			}
			return ret;
		}

		public bool IsAvailable(int order) {
			if (order != 1 && order != 2) return false;
			if (!Has1StHarmo() || (order == 2 && !Has2NdHarmo())) return false;
			return true;
		}

		#endregion

		#region Harmo calculus

		/// <summary>
		/// Adds all eight keys, X then Y, so the ContainsKey checks in GetFilteredDut always find a
		/// value.
		/// </summary>
		private Dictionary<HarmoType, float> GetAmplitudePhase(IList listX, IList listY, float revolution) {
			var ret = new Dictionary<HarmoType, float>();
			float ma1;
			float p1;
			float ma2;
			float p2;
			ExtractedHamonic(listX, revolution, out ma1, out p1, out ma2, out p2);
			ret.Add(HarmoType.Xa1, ma1);
			ret.Add(HarmoType.Xp1, p1);
			ret.Add(HarmoType.Xa2, ma2);
			ret.Add(HarmoType.Xp2, p2);
			ExtractedHamonic(listY, revolution, out ma1, out p1, out ma2, out p2);
			ret.Add(HarmoType.Ya1, ma1);
			ret.Add(HarmoType.Yp1, p1);
			ret.Add(HarmoType.Ya2, ma2);
			ret.Add(HarmoType.Yp2, p2);
			return ret;
		}


		/// <summary>
		/// Correlates the samples with sin and cos at revolution cycles per N samples and at twice
		/// that rate, then divides by N/2 to get amplitudes. Phase is Atan2(cos sum, sin sum).
		/// Example: N = 4, revolution = 1, samples [1, 0, -1, 0] give a sin sum of 0 and a cos sum
		/// of 2, so ma1 = 1 and phase1 = π/2.
		/// </summary>
		private void ExtractedHamonic(IList list, float revolution,
			out float ma1, out float phase1, out float ma2, out float phase2) {
			var lis1 = new ArrayList();
			var lis2 = new ArrayList();
			var lis3 = new ArrayList();
			var lis4 = new ArrayList();
			float re1 = 0f;
			float im1 = 0f;
			float re2 = 0f;
			float im2 = 0f;
			// Elements must be boxed floats, since other boxed types throw on the unboxing cast.
			// With an empty list, 0/0 makes every output NaN.
			int N = list.Count;
			for (int i = 0; i < N; i++) {
				lis1.Add((float)Math.Sin(2.0f * Math.PI * revolution * i / N));
				lis2.Add((float)Math.Cos(2.0f * Math.PI * revolution * i / N));
				lis3.Add((float)Math.Sin(2.0f * Math.PI * revolution * i / N * 2)); // 2nd
				lis4.Add((float)Math.Cos(2.0f * Math.PI * revolution * i / N * 2)); // 2nd
				re1 += (float)list[i] * (float)lis1[i];
				im1 += (float)list[i] * (float)lis2[i];
				re2 += (float)list[i] * (float)lis3[i]; // 2nd
				im2 += (float)list[i] * (float)lis4[i]; // 2nd
			}
			re1 /= N / 2.0f;
			im1 /= N / 2.0f;
			re2 /= N / 2.0f; // 2nd
			im2 /= N / 2.0f; // 2nd
			ma1 = (float)Math.Sqrt(re1 * re1 + im1 * im1);
			phase1 = (float)Math.Atan2(im1, re1);
			ma2 = (float)Math.Sqrt(re2 * re2 + im2 * im2); // 2nd
			phase2 = (float)Math.Atan2(im2, re2); // 2nd
		}

		#endregion

		#region private methods

		// helper
		private static bool VerifValidData(IScalarPoint point) {
			// A point counts as valid when its last value differs from the invalid marker.
			return point.YLast != MeasurementValue.InvalidValue;
		}

		/// <summary>
		/// The first order needs the tacho and all four first-order points; Has2NdHarmo applies the
		/// same rule to the second-order points.
		/// </summary>
		private bool Has1StHarmo() {
			return tacho != null && xa1 != null && xp1 != null && ya1 != null && yp1 != null;
		}

		private bool Has2NdHarmo() {
			return tacho != null && xa2 != null && xp2 != null && ya2 != null && yp2 != null;
		}

		private static float DetectorFactor(Detector detector) {
			// Multiplies a true-peak amplitude by √2 for Absolute and by 1/√2 for RMS; all other
			// detectors use 1.
			if (detector == Detector.Absolute) return (float)Math.Sqrt(2); // conversion from True to Absolute
			if (detector == Detector.RMS) return (float)(1.0 / Math.Sqrt(2)); // conversion from True to RMS
			return 1;
		}
		#endregion
	}
}
