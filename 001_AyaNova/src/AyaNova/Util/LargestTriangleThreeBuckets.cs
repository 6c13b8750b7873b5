using System;
using System.Collections.Generic;

namespace AyaNova.Util
{
    /// <summary>
    /// Downsamples a series of (x, y) points, sorted on x, to at most threshold points with the
    /// largest-triangle-three-buckets method: the first and last points stay, and each bucket between
    /// keeps the point forming the largest triangle with the previously kept point and the next bucket's mean.
    /// </summary>
    internal static class LargestTriangleThreeBucketsExtension
    {
        internal static List<Tuple<double, double>> LargestTriangleThreeBuckets(this List<Tuple<double, double>> data, int threshold)
        {
            if (threshold >= data.Count || threshold < 3)
                return data;
            var sampled = new List<Tuple<double, double>>(threshold) { data[0] };
            double every = (double)(data.Count - 2) / (threshold - 2);
            int a = 0;
            for (int i = 0; i < threshold - 2; i++)
            {
                int nextStart = (int)Math.Floor((i + 1) * every) + 1;
                int nextEnd = Math.Min((int)Math.Floor((i + 2) * every) + 1, data.Count);
                double avgX = 0, avgY = 0;
                for (int j = nextStart; j < nextEnd; j++) { avgX += data[j].Item1; avgY += data[j].Item2; }
                avgX /= nextEnd - nextStart;
                avgY /= nextEnd - nextStart;
                int start = (int)Math.Floor(i * every) + 1;
                double maxArea = -1;
                int maxAt = start;
                for (int j = start; j < nextStart; j++)
                {
                    double area = Math.Abs((data[a].Item1 - avgX) * (data[j].Item2 - data[a].Item2) - (data[a].Item1 - data[j].Item1) * (avgY - data[a].Item2));
                    if (area > maxArea) { maxArea = area; maxAt = j; }
                }
                sampled.Add(data[maxAt]);
                a = maxAt;
            }
            sampled.Add(data[data.Count - 1]);
            return sampled;
        }
    }
}
