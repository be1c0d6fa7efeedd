/*
 * Five kinds, from Source through SortingTolerance, valued 0 to 4.
 */
using System;

namespace SMU.Model
{
    public enum SourceType : int
    {
        Source = 0,
        Limit,
        StepSize,
        Math,
        SortingTolerance
    };
}
