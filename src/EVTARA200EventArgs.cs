using System;

namespace CalmeVia
{
    /// <summary>
    /// Sent with ReaderDataChanged when new readings are available.
    /// </summary>
    public class EVTARA200EventArgs : EventArgs
    {
    }
}
