/*
 * Contract for a source shape. It reports a CHNL_MODE and holds a MeasurementCount. It keeps a
 * power limit as text, set through SetPowerLimit, and shares HasChanged, ValidationRequired, the
 * range setters and SetInstrument with the other setting contracts.
 */
using System;
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    public interface ISourceShape
    {
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler ModelChanged;

        string Info { get; }
        string Name { get; }
        MeasurementCount MeasCount { get; set; }
        bool HasChanged { get; set; }
        bool ValidationRequired { get; set; }
        string PowerLimitValue { get; }
        CHNL_MODE ModeType { get; }
        GenericInstrument Settings { get; }
        void ResetHasChanged();
        void SetCurrentRange(CurrentRange range, bool raiseEvents);
        void SetVoltageRange(VoltageRange range, bool raiseEvents);
        void SetPowerLimit(string value);
        string SetInstrument(Instrument.GenericInstrument settings);
    }
}
