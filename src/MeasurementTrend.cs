/*
 * Smooths readings into a trend: a reading beyond the tolerance from the trend restarts the
 * history; from three kept readings on, the trend is their moving average.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalmeVia
{
    internal class MeasurementTrend
    {
        double trend;
        List<double> valueList;
        int maxCount;

        double tolerance;
        public MeasurementTrend(int maxToAverage, double Tolerance)
        {
            maxCount = maxToAverage;
            // Windows below 3 are raised to 3.
            if (maxCount < 3)
            {
                maxCount = 3;
            }
            tolerance = Tolerance;
            valueList = new List<double>();
        }

        public double Add(double value)
        {
            // Before the first call the trend is 0, so the first reading is compared against 0.
            if(Math.Abs(trend - value) > tolerance)
            {
                valueList.Clear();
            }
            valueList.Add(value);
            if (valueList.Count == 1)
            {
                trend = value;
            }
            else if (valueList.Count == 2)
            {
                trend = value;
            }
            else
            {
                while (this.valueList.Count > maxCount)
                {
                    valueList.RemoveAt(0);
                }
                // Example: window 3, tolerance 1, readings 10, 10.4, 10.2 give trends 10, 10.4,
                // then their mean 10.2.
                trend = valueList.Average();
            }
            return trend;
        }


    }
}
