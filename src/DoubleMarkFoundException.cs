/*
 * Declares an exception type that adds no state of its own beyond what System.Exception provides.
 */
using System;
using System.Windows.Forms;
using MccDaq;

namespace CalmeVia
{
    public class DoubleMarkFoundException : System.Exception
    {
        public DoubleMarkFoundException()
        {
        }

        public DoubleMarkFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passing the causing exception to the base keeps it available as InnerException, so its
        /// stack trace survives the wrapping.
        /// </summary>
        public DoubleMarkFoundException(string message, System.Exception inner)
            : base(message, inner)
        {
        }
    }
}
