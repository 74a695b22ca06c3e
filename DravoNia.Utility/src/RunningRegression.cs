/*
 * Fits y on x by least squares without keeping the points: two RunningStats follow x and y, and S
 * sums the products of their deviations from the means; Slope, Intercept and Correlation are
 * derived from these, and + merges two fits.
 */
namespace DravoNia.Utility
{
    public class RunningRegression
    {
        public long N => X.N;
        public double Slope => S / (X.Variance * (N - 1));
        public double Intercept => Y.Mean - Slope * X.Mean;
        public double Correlation => S / ((N - 1) * X.StdDev * Y.StdDev);

        public RunningRegression()
        {
            X = new RunningStats();
            Y = new RunningStats();
        }

        public RunningRegression(RunningRegression a, RunningRegression b)
        {
            X = a.X + b.X;
            Y = a.Y + b.Y;
            double deltaX = b.X.Mean - a.X.Mean;
            double deltaY = b.Y.Mean - a.Y.Mean;
            // N here is already the combined count, because X is assigned first.
            S = a.S + b.S + a.N * b.N * deltaX * deltaY / N;
        }

        public RunningRegression Clone()
        {
            // Copies the stats objects, so Push or Clear on the clone leaves the original alone.
            return new RunningRegression() { X = X.Clone(), Y = Y.Clone(), S = S };
        }

        public RunningRegression Clear()
        {
            X.Clear();
            Y.Clear();
            S = 0;
            return this;
        }

        public RunningRegression Push(double x, double y)
        {
            // Uses the means from before this pair, so it runs before both Push calls; after
            // (1,2), pushing (3,6) adds (1−3)(2−6)·1/2 = 4.
            S += (X.Mean - x) * (Y.Mean - y) * N / (N + 1);
            X.Push(x);
            Y.Push(y);
            return this;
        }

        public static RunningRegression operator +(RunningRegression a, RunningRegression b)
        {
            return new RunningRegression(a, b);
        }

        private RunningStats X, Y;
        private double S;
    }
}
