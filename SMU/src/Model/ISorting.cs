/*
 * Contract for a sorting setup built around a primary and a secondary MeasurementType, which
 * SetMeasurementType picks between through its primary flag. It shares the change tracking, range
 * setters and SetInstrument found on IMath and ISourceShape.
 */
using System;
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    public interface ISorting
    {
        string Name { get; }
        string Info { get; }
        string FullInfo { get; }
        bool HasChanged { get; set; }
        bool ValidationRequired { get; set; }
        GenericInstrument Settings { get; }
        MeasurementType PrimaryMeasurement { get; }
        MeasurementType SecondaryMeasurement { get; }

        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler ModelChanged;

        void ResetHasChanged();
        void SetCurrentRange(CurrentRange range, bool raiseEvents);
        void SetVoltageRange(VoltageRange range, bool raiseEvents);
        void SetMeasurementType(MeasurementType measurementType, bool primary);
        string SetInstrument(Instrument.GenericInstrument settings);
    }
}
