/*
 * Severity levels ordered from Trace (0) to Critical (5), with None at 99.
 */
using System.Diagnostics;

namespace DataAcquisition.Helpers
{
    public enum DebugLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        None = 99
    }
}
