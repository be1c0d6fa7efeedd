/*
 * Unit contract tying a Name and Unit text to a MeasurementType.
 */
using System;

namespace SMU.Model
{
    public interface IUnits
    {
        string Name { get; }
        MeasurementType Type { get; }
        string Unit { get; }
    }
}
