/*
 * Exercises MeasurementTrend only through the values Add returns, checking the averaging window,
 * its lower limit of three and the restart after a jump past tolerance.
 */
using Xunit;

namespace CalmeVia
{
    public class MeasurementTrendTests
    {
        [Fact]
        public void Values_within_tolerance_are_averaged_from_the_third_over_the_newest_window()
        {
            MeasurementTrend trend = new MeasurementTrend(4, 5.0);
            Assert.Equal(10, trend.Add(10));
            Assert.Equal(11, trend.Add(11));
            Assert.Equal(12, trend.Add(15));
            Assert.Equal(12.5, trend.Add(14));
            // 10, 11 and 15 give (10+11+15)/3 = 12; with window 4 the fifth value leaves 11, 15,
            // 14 and 16, which average 14.
            Assert.Equal(14, trend.Add(16));
        }

        [Fact]
        public void A_window_below_three_is_raised_to_three()
        {
            MeasurementTrend trend = new MeasurementTrend(1, 5.0);
            trend.Add(1);
            trend.Add(2);
            trend.Add(3);
            Assert.Equal(3, trend.Add(4));
        }

        [Fact]
        public void A_jump_past_tolerance_restarts_at_the_new_value()
        {
            MeasurementTrend trend = new MeasurementTrend(10, 5.0);
            trend.Add(10);
            trend.Add(11);
            trend.Add(12);
            Assert.Equal(30, trend.Add(30));
            Assert.Equal(31, trend.Add(31));
            // After the restart 30 and 31 come back as they are, then (30+31+32)/3 = 31.
            Assert.Equal(31, trend.Add(32));
        }
    }
}
