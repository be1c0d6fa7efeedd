/*
 * Contract for a math setting. It carries instrument Settings and change tracking through
 * HasChanged and ResetHasChanged. Its range setters take a raiseEvents flag, GetValue maps a
 * double level to a double, and Duplicate returns another IMath.
 */
using System;
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    public interface IMath
    {
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler ModelChanged;

        GenericInstrument Settings { get; }
        string Name { get; }
        string Info { get; }
        string FullInfo { get; }
        MeasurementType MeasurementType { get; set; }
        bool HasChanged { get; set; }
        bool ValidationRequired { get; set; }
        string ReferenceText { get; }
        void ResetHasChanged();
        string SetInstrument(Instrument.GenericInstrument settings);
        void SetCurrentRange(CurrentRange range, bool raiseEvents);
        void SetVoltageRange(VoltageRange range, bool raiseEvents);
        double GetValue(double level);
        string GetCalculatedUnits(string measurementUnits);
        IMath Duplicate();
    }
}
