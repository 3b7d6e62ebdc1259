using System;

namespace CalmeVia
{
    static class Program
    {
        /// <summary>
        /// The reader's constructor finds the board, dumps the raw data and exits.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new CalmeVia(null);
        }
    }
}
