// Stands in for the ALGLIB numerical library: 1-D splines (linear, Akima, cubic with parabolic or
// periodic ends) and the least-squares polynomial fit, with the names and signatures the plots call.
using System;

public partial class alglib
{
    /// <summary>A piecewise cubic Hermite spline (linear: derivatives unused).</summary>
    public class spline1dinterpolant
    {
        internal double[] x, y, d;
        internal bool linear;
    }

    /// <summary>A polynomial, held here by its power-basis coefficients.</summary>
    public class barycentricinterpolant
    {
        internal double[] c;
    }

    public class polynomialfitreport
    {
        public double rmserror;
        public double maxerror;
    }

    public static void spline1dbuildlinear(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = Sorted(x, y);
        c.linear = true;
    }

    public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = Sorted(x, y);
        int n = c.x.Length;
        if (n < 5)
        {
            c.linear = true;
            return;
        }
        var dd = new double[n - 1];
        for (int i = 0; i < n - 1; i++) dd[i] = (c.y[i + 1] - c.y[i]) / (c.x[i + 1] - c.x[i]);
        var w = new double[n - 1];
        for (int i = 1; i < n - 1; i++) w[i] = Math.Abs(dd[i] - dd[i - 1]);
        c.d = new double[n];
        for (int i = 2; i < n - 2; i++)
        {
            c.d[i] = Math.Abs(w[i - 1]) + Math.Abs(w[i + 1]) != 0
                ? (w[i + 1] * dd[i - 1] + w[i - 1] * dd[i]) / (w[i + 1] + w[i - 1])
                : ((c.x[i + 1] - c.x[i]) * dd[i - 1] + (c.x[i] - c.x[i - 1]) * dd[i]) / (c.x[i + 1] - c.x[i - 1]);
        }
        c.d[0] = Diff3(c.x[0], c.x[0], c.y[0], c.x[1], c.y[1], c.x[2], c.y[2]);
        c.d[1] = Diff3(c.x[1], c.x[0], c.y[0], c.x[1], c.y[1], c.x[2], c.y[2]);
        c.d[n - 2] = Diff3(c.x[n - 2], c.x[n - 3], c.y[n - 3], c.x[n - 2], c.y[n - 2], c.x[n - 1], c.y[n - 1]);
        c.d[n - 1] = Diff3(c.x[n - 1], c.x[n - 3], c.y[n - 3], c.x[n - 2], c.y[n - 2], c.x[n - 1], c.y[n - 1]);
    }

    public static double spline1dcalc(spline1dinterpolant c, double t)
    {
        int n = c.x.Length;
        if (n == 1) return c.y[0];
        int lo = 0, hi = n - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (c.x[mid] <= t) lo = mid; else hi = mid;
        }
        double h = c.x[hi] - c.x[lo];
        double s = (t - c.x[lo]) / h;
        if (c.linear) return c.y[lo] + s * (c.y[hi] - c.y[lo]);
        double s2 = s * s, s3 = s2 * s;
        return (2 * s3 - 3 * s2 + 1) * c.y[lo] + (s3 - 2 * s2 + s) * h * c.d[lo]
               + (-2 * s3 + 3 * s2) * c.y[hi] + (s3 - s2) * h * c.d[hi];
    }

    /// <summary>Cubic spline through (x, y) with parabolically terminated ends, evaluated at x2.</summary>
    public static void spline1dconvcubic(double[] x, double[] y, double[] x2, ref double[] y2)
    {
        double[] r;
        spline1dconvcubic(x, y, x.Length, 0, 0.0, 0, 0.0, x2, x2.Length, out r);
        y2 = r;
    }

    /// <summary>
    /// Cubic spline through the first n points, evaluated at the first n2 points of x2. A boundary
    /// type of -1 (on both ends) makes it periodic; any other type ends it parabolically.
    /// </summary>
    public static void spline1dconvcubic(double[] x, double[] y, int n, int boundltype, double boundl,
        int boundrtype, double boundr, double[] x2, int n2, out double[] y2)
    {
        var xs = new double[n];
        var ys = new double[n];
        Array.Copy(x, xs, n);
        Array.Copy(y, ys, n);
        spline1dinterpolant c = Sorted(xs, ys);
        n = c.x.Length;
        y2 = new double[n2];
        if (n < 2)
        {
            for (int i = 0; i < n2; i++) y2[i] = n == 1 ? c.y[0] : 0;
            return;
        }
        // ALGLIB also accepts boundary types 1 and 2, which set the first or second derivative at
        // that end to boundl or boundr. This stub ignores boundl and boundr and ends the spline
        // parabolically for every type except -1, and it uses the periodic form only when both
        // ends are -1 and there are at least three points.
        c.d = boundltype == -1 && boundrtype == -1 && n > 2 ? PeriodicSlopes(c) : ParabolicSlopes(c);
        for (int i = 0; i < n2; i++) y2[i] = spline1dcalc(c, x2[i]);
    }

    /// <summary>
    /// Least-squares polynomial with m coefficients (degree m - 1) through the points; info is 1.
    /// </summary>
    public static void polynomialfit(double[] x, double[] y, int m, out int info, out barycentricinterpolant p, out polynomialfitreport rep)
    {
        int n = Math.Min(x.Length, y.Length);
        double xc = 0, xs = 0;
        for (int i = 0; i < n; i++) xc += x[i];
        xc = n > 0 ? xc / n : 0;
        for (int i = 0; i < n; i++) xs = Math.Max(xs, Math.Abs(x[i] - xc));
        if (xs == 0) xs = 1;
        // Normal equations in the scaled variable t = (x - xc) / xs.
        var a = new double[m, m + 1];
        for (int i = 0; i < n; i++)
        {
            double t = (x[i] - xc) / xs;
            var pw = new double[m];
            pw[0] = 1;
            for (int k = 1; k < m; k++) pw[k] = pw[k - 1] * t;
            for (int r = 0; r < m; r++)
            {
                for (int k = 0; k < m; k++) a[r, k] += pw[r] * pw[k];
                a[r, m] += pw[r] * y[i];
            }
        }
        double[] ct = Solve(a, m);
        // Back to powers of x: sum ct[k] * ((x - xc) / xs)^k.
        var c = new double[m];
        for (int k = 0; k < m; k++)
        {
            double f = ct[k] / Math.Pow(xs, k);
            for (int j = 0; j <= k; j++) c[j] += f * Binomial(k, j) * Math.Pow(-xc, k - j);
        }
        p = new barycentricinterpolant { c = c };
        rep = new polynomialfitreport();
        double sum = 0;
        for (int i = 0; i < n; i++)
        {
            double v = 0;
            for (int k = m - 1; k >= 0; k--) v = v * ((x[i] - xc) / xs) + ct[k];
            double e = Math.Abs(v - y[i]);
            sum += e * e;
            rep.maxerror = Math.Max(rep.maxerror, e);
        }
        rep.rmserror = n > 0 ? Math.Sqrt(sum / n) : 0;
        // This stub always sets info to 1 and never checks m, whereas ALGLIB throws an exception
        // for an m below 1.
        info = 1;
    }

    public static void polynomialbar2pow(barycentricinterpolant p, out double[] a)
    {
        a = (double[])p.c.Clone();
    }

    /// <summary>
    /// ALGLIB throws when given fewer than two points or when sorted x values repeat. This stub
    /// accepts both: spline1dcalc returns y[0] everywhere for a single point, and a repeated x is
    /// kept as an interval of zero width.
    /// </summary>
    private static spline1dinterpolant Sorted(double[] x, double[] y)
    {
        int n = Math.Min(x.Length, y.Length);
        var xs = new double[n];
        var ys = new double[n];
        Array.Copy(x, xs, n);
        Array.Copy(y, ys, n);
        Array.Sort(xs, ys);
        return new spline1dinterpolant { x = xs, y = ys };
    }

    private static double Diff3(double t, double x0, double f0, double x1, double f1, double x2, double f2)
    {
        // Derivative at t of the parabola through three points.
        double a = (f2 - f0 - (x2 - x0) * (f1 - f0) / (x1 - x0)) / ((x2 - x0) * (x2 - x1));
        double b = (f1 - f0) / (x1 - x0) - a * (x1 + x0);
        return 2 * a * t + b;
    }

    /// <summary>Slopes of the C2 cubic spline whose end intervals are parabolas.</summary>
    private static double[] ParabolicSlopes(spline1dinterpolant c)
    {
        int n = c.x.Length;
        var sub = new double[n];
        var diag = new double[n];
        var sup = new double[n];
        var rhs = new double[n];
        diag[0] = 1; sup[0] = 1; rhs[0] = 2 * (c.y[1] - c.y[0]) / (c.x[1] - c.x[0]);
        for (int i = 1; i < n - 1; i++)
        {
            double hl = c.x[i] - c.x[i - 1], hr = c.x[i + 1] - c.x[i];
            sub[i] = hr;
            diag[i] = 2 * (hl + hr);
            sup[i] = hl;
            rhs[i] = 3 * (hr * (c.y[i] - c.y[i - 1]) / hl + hl * (c.y[i + 1] - c.y[i]) / hr);
        }
        sub[n - 1] = 1; diag[n - 1] = 1; rhs[n - 1] = 2 * (c.y[n - 1] - c.y[n - 2]) / (c.x[n - 1] - c.x[n - 2]);
        return Thomas(sub, diag, sup, rhs);
    }

    /// <summary>Slopes of the periodic cubic spline (the last value is taken equal to the first).</summary>
    private static double[] PeriodicSlopes(spline1dinterpolant c)
    {
        int n = c.x.Length;
        int m = n - 1;
        var sub = new double[m];
        var diag = new double[m];
        var sup = new double[m];
        var rhs = new double[m];
        for (int i = 0; i < m; i++)
        {
            int il = i == 0 ? m - 1 : i - 1;
            double hl = c.x[il + 1] - c.x[il], hr = c.x[i + 1] - c.x[i];
            double yl = i == 0 ? c.y[m - 1] : c.y[i - 1];
            sub[i] = hr;
            diag[i] = 2 * (hl + hr);
            sup[i] = hl;
            rhs[i] = 3 * (hr * (c.y[i] - yl) / hl + hl * (c.y[i + 1] - c.y[i]) / hr);
        }
        double[] d = CyclicThomas(sub, diag, sup, rhs);
        var all = new double[n];
        Array.Copy(d, all, m);
        all[m] = d[0];
        return all;
    }

    private static double[] Thomas(double[] a, double[] b, double[] c, double[] r)
    {
        int n = b.Length;
        var cp = new double[n];
        var dp = new double[n];
        cp[0] = c[0] / b[0];
        dp[0] = r[0] / b[0];
        for (int i = 1; i < n; i++)
        {
            double den = b[i] - a[i] * cp[i - 1];
            cp[i] = i < n - 1 ? c[i] / den : 0;
            dp[i] = (r[i] - a[i] * dp[i - 1]) / den;
        }
        var x = new double[n];
        x[n - 1] = dp[n - 1];
        for (int i = n - 2; i >= 0; i--) x[i] = dp[i] - cp[i] * x[i + 1];
        return x;
    }

    /// <summary>Tridiagonal system with corner entries a[0] (row 0) and c[n-1] (row n-1), by Sherman-Morrison.</summary>
    private static double[] CyclicThomas(double[] a, double[] b, double[] c, double[] r)
    {
        int n = b.Length;
        if (n == 1) return new[] { r[0] / (b[0] + a[0] + c[0]) };
        double alpha = c[n - 1], beta = a[0], gamma = -b[0];
        var bb = (double[])b.Clone();
        bb[0] = b[0] - gamma;
        bb[n - 1] = b[n - 1] - alpha * beta / gamma;
        double[] x = Thomas(a, bb, c, r);
        var u = new double[n];
        u[0] = gamma;
        u[n - 1] = alpha;
        double[] z = Thomas(a, bb, c, u);
        double fact = (x[0] + beta * x[n - 1] / gamma) / (1 + z[0] + beta * z[n - 1] / gamma);
        for (int i = 0; i < n; i++) x[i] -= fact * z[i];
        return x;
    }

    private static double[] Solve(double[,] a, int m)
    {
        for (int col = 0; col < m; col++)
        {
            int piv = col;
            for (int r = col + 1; r < m; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
            for (int k = 0; k <= m; k++) { double t = a[col, k]; a[col, k] = a[piv, k]; a[piv, k] = t; }
            double p = a[col, col];
            if (p == 0) continue;
            for (int r = 0; r < m; r++)
            {
                if (r == col) continue;
                double f = a[r, col] / p;
                for (int k = col; k <= m; k++) a[r, k] -= f * a[col, k];
            }
        }
        var x = new double[m];
        for (int i = 0; i < m; i++) x[i] = a[i, i] == 0 ? 0 : a[i, m] / a[i, i];
        return x;
    }

    private static double Binomial(int n, int k)
    {
        double r = 1;
        for (int i = 1; i <= k; i++) r = r * (n - k + i) / i;
        return r;
    }
}
