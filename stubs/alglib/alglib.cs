// Stand-in for ALGLIB (the `alglib` class of its C# edition): only the non-linear least-squares members the
// program calls (lsfit..., minlm...). The fit itself is handed on to MathNet.Numerics' Levenberg-Marquardt minimiser
// with a numerical Jacobian. It does not do: the diffstep argument (MathNet picks its own difference steps), report
// callbacks (never asked for), analytic gradients, reports beyond iterationscount and wrmserror, any other ALGLIB part.
// Bounds are kept by mapping each parameter onto an unbounded one (MathNet takes only finite bounds, the program
// leaves UBound at +infinity); a start outside its box is moved into it, lower == upper freezes the parameter.
// epsf is MathNet's function tolerance (stop when the sum of squares falls below it), not ALGLIB's relative decrease.
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

public class alglib
{
    public delegate void ndimensional_pfunc(double[] c, double[] x, ref double func, object obj);
    public delegate void ndimensional_fvec(double[] arg, double[] fi, object obj);
    public delegate void ndimensional_rep(double[] arg, double func, object obj);

    public class minlmstate
    {
        internal int m, iterations, info;
        internal double[] x, bndl, bndu;
        internal double epsg, epsf, epsx, wrms;
        internal int maxits;
    }

    public class minlmreport
    {
    }

    public class lsfitstate
    {
        internal minlmstate lm = new minlmstate();
        internal double[,] x;
        internal double[] y, w;
    }

    public class lsfitreport
    {
        public int iterationscount;
        public double wrmserror;
    }

    public static void minlmcreatev(int m, double[] x, double diffstep, out minlmstate state)
    {
        state = new minlmstate { m = m, x = (double[])x.Clone() };
    }

    public static void minlmsetbc(minlmstate state, double[] bndl, double[] bndu)
    {
        state.bndl = (double[])bndl.Clone();
        state.bndu = (double[])bndu.Clone();
    }

    public static void minlmsetcond(minlmstate state, double epsg, double epsf, double epsx, int maxits)
    {
        state.epsg = epsg;
        state.epsf = epsf;
        state.epsx = epsx;
        state.maxits = maxits;
    }

    public static void minlmoptimize(minlmstate state, ndimensional_fvec fvec, ndimensional_rep rep, object obj)
    {
        solve(state, (x, fi) => fvec(x, fi, obj));
    }

    public static void minlmresults(minlmstate state, out double[] x, out minlmreport rep)
    {
        x = (double[])state.x.Clone();
        rep = new minlmreport();
    }

    public static void lsfitcreatewf(double[,] x, double[] y, double[] w, double[] c, double diffstep, out lsfitstate state)
    {
        lsfitcreatef(x, y, c, diffstep, out state);
        state.w = (double[])w.Clone();
    }

    public static void lsfitcreatef(double[,] x, double[] y, double[] c, double diffstep, out lsfitstate state)
    {
        state = new lsfitstate { x = (double[,])x.Clone(), y = (double[])y.Clone() };
        minlmcreatev(y.Length, c, diffstep, out state.lm);
    }

    public static void lsfitsetbc(lsfitstate state, double[] bndl, double[] bndu)
    {
        minlmsetbc(state.lm, bndl, bndu);
    }

    public static void lsfitsetcond(lsfitstate state, double epsf, double epsx, int maxits)
    {
        minlmsetcond(state.lm, 0, epsf, epsx, maxits);
    }

    // Residual i is w[i] * (f(c, x[i]) - y[i]), so the fit minimises the weighted sum of squares.
    public static void lsfitfit(lsfitstate state, ndimensional_pfunc func, ndimensional_rep rep, object obj)
    {
        solve(state.lm, (c, fi) =>
        {
            double[] xi = new double[state.x.GetLength(1)];
            for (int i = 0; i < fi.Length; i++)
            {
                for (int j = 0; j < xi.Length; j++)
                    xi[j] = state.x[i, j];
                double f = 0;
                func(c, xi, ref f, obj);
                fi[i] = (state.w == null ? 1 : state.w[i]) * (f - state.y[i]);
            }
        });
    }

    public static void lsfitresults(lsfitstate state, out int info, out double[] c, out lsfitreport rep)
    {
        info = state.lm.info;
        c = (double[])state.lm.x.Clone();
        rep = new lsfitreport { iterationscount = state.lm.iterations, wrmserror = state.lm.wrms };
    }

    // Minimises the sum of squares of the m residuals that residuals(x, fi) writes into fi, with x inside the bounds.
    static void solve(minlmstate s, Action<double[], double[]> residuals)
    {
        int n = s.x.Length;
        double[] lo = new double[n], hi = new double[n], p0 = new double[n];
        List<bool> isFixed = new List<bool>();
        for (int i = 0; i < n; i++)
        {
            lo[i] = s.bndl == null ? double.NegativeInfinity : s.bndl[i];
            hi[i] = s.bndu == null ? double.PositiveInfinity : s.bndu[i];
            p0[i] = inner(Math.Min(Math.Max(s.x[i], lo[i]), hi[i]), lo[i], hi[i]);
            isFixed.Add(lo[i] == hi[i]);
        }
        Func<Vector<double>, double[]> outerx = p =>
        {
            double[] x = new double[n];
            for (int i = 0; i < n; i++)
                x[i] = outer(p[i], lo[i], hi[i]);
            return x;
        };
        Func<Vector<double>, Vector<double>, Vector<double>> model = (p, t) =>
        {
            double[] fi = new double[s.m];
            residuals(outerx(p), fi);
            return Vector<double>.Build.DenseOfArray(fi);
        };
        IObjectiveModel objective = ObjectiveFunction.NonlinearModel(model,
            Vector<double>.Build.Dense(s.m, i => i), Vector<double>.Build.Dense(s.m));
        LevenbergMarquardtMinimizer minimizer = new LevenbergMarquardtMinimizer(1e-3, tol(s.epsg), tol(s.epsx), tol(s.epsf),
            s.maxits > 0 ? s.maxits : -1);
        NonlinearMinimizationResult result = minimizer.FindMinimum(objective, Vector<double>.Build.DenseOfArray(p0),
            null, null, null, isFixed);

        s.x = outerx(result.MinimizingPoint);
        s.iterations = result.Iterations;
        double[] r = new double[s.m];
        residuals(s.x, r);
        double sum = 0;
        foreach (double ri in r)
            sum += ri * ri;
        s.wrms = Math.Sqrt(sum / s.m);
        switch (result.ReasonForExit)
        {
            case ExitCondition.InvalidValues: s.info = -8; break;
            case ExitCondition.ExceedIterations: s.info = 5; break;
            case ExitCondition.RelativePoints: s.info = 2; break;
            case ExitCondition.RelativeGradient: s.info = 4; break;
            default: s.info = 1; break;
        }
    }

    static double tol(double eps)
    {
        return eps > 0 ? eps : 1e-15;
    }

    // Bounded parameter x from the unbounded p: sine between two bounds, sqrt(p^2+1) past one bound.
    static double outer(double p, double lo, double hi)
    {
        bool l = !double.IsInfinity(lo), h = !double.IsInfinity(hi);
        if (l && h)
            return lo == hi ? lo : lo + (hi - lo) * (Math.Sin(p) + 1) / 2;
        if (l)
            return lo - 1 + Math.Sqrt(p * p + 1);
        if (h)
            return hi + 1 - Math.Sqrt(p * p + 1);
        return p;
    }

    // Inverse of outer; a start exactly on a bound is moved a step off it, where the mapping's slope is not zero.
    static double inner(double x, double lo, double hi)
    {
        bool l = !double.IsInfinity(lo), h = !double.IsInfinity(hi);
        if (l && h)
            return lo == hi ? 0 : Math.Max(-1.57, Math.Min(1.57, Math.Asin(2 * (x - lo) / (hi - lo) - 1)));
        if (l)
            return Math.Max(0.001, Math.Sqrt((x - lo + 1) * (x - lo + 1) - 1));
        if (h)
            return Math.Max(0.001, Math.Sqrt((hi - x + 1) * (hi - x + 1) - 1));
        return x;
    }
}
