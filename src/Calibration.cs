/*
 * Declares an internal class with no fields, whose only constructor does nothing.
 */
namespace CalmeVia
{
	class Calibration
	{
		public Calibration()
		{
		}
	}
}
