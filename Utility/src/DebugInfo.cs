using System;

namespace Utility
{
    /// <summary>
    /// One entry of the debug queue: when it was added, its kind, where it came from and its text.
    /// </summary>
    public class DebugInfo
    {
        public DateTime dt;
        public DebugQueue.DiagDebugType debugType;
        public DebugQueue.DiagSource source;
        public string subSection;
        public string data;
    }
}
