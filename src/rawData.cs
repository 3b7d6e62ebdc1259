/*
 * Holds one sample: a timing value, a reference-mark flag and an ADC reading, filled in by the
 * constructor.
 */
namespace CalmeVia
{
    public class rawData
    {
        public long msTiming { get; set; }
        public bool ReferenceMark { get; set; }
        public int adc { get; set; }
        public rawData(long t, bool r, int a)
        {
            msTiming = t;
            ReferenceMark = r;
            adc = a;

        }
    }
}
