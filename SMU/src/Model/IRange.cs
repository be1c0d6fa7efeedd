/*
 * Range contract with Units, an Auto flag, text, and three Range limits for source and compliance.
 */
using System;

namespace SMU.Model
{
    public interface IRange
    {
        IUnits Units { get; }
        bool Auto { get; }
        string Name { get; }
        string Info { get; }
        Range SourceLimit { get; }
        Range ComplianceLowerLimit { get; }
        Range ComplianceUpperLimit { get; }
    }
}
