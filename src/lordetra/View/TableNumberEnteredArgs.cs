using System;

namespace lordetra.View
{
    /// <summary>
    /// Carries the table number and its group.
    /// </summary>
    public class TableNumberEnteredArgs
    {
        public string TableNumber;
        public String TableGroup;
    }
}
