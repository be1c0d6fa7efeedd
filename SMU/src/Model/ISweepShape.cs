/*
 * Contract for a sweep: Start and End SteadySource levels and a TotalPoints count, each also read
 * back as text, plus MaxLevel. It holds a power limit and a buffer limit, set through
 * SetPowerLimit and SetBufferLimit. Unlike ISourceShape, it exposes IsValidValue but no HasChanged
 * property, though ResetHasChanged remains.
 */
using System;
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    public interface ISweepShape
    {
        event EventHandler ModelChanged;
        event PropertyChangedEventHandler PropertyChanged;

        string Name { get; }
        string Info { get; }
        double MaxLevel { get; }
        string PowerLimitValue { get; }
        GenericInstrument Settings { get; }

        SteadySource Start { get; }
        SteadySource End { get; }
        NumberCount TotalPoints { get; }
        string TotalPointsValue { get; }
        string StartValue { get; }
        string EndValue { get; }
        int BufferLimitValue { get; }
        void SetCurrentRange(CurrentRange range, bool raiseEvents);
        void SetVoltageRange(VoltageRange range, bool raiseEvents);
        void SetPowerLimit(string value);
        string SetInstrument(Instrument.GenericInstrument settings);
        void SetBufferLimit(int value);
        bool IsValidValue(object value);
        void ResetHasChanged();
    }
}
