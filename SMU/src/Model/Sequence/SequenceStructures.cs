using System;
using System.ComponentModel;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Contract for one sequence action. Each implementer exposes Name, Info and Value as display
    /// strings, and raises ActionChanged alongside PropertyChanged so the owning step can refresh
    /// its summary. Duplicate must return an independent copy, so editing a duplicated step never
    /// alters the source step.
    /// </summary>
    public interface IAction
    {
        #region Events
        /// <summary>Event for when a property has changed</summary>
        event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Event for when a read property has changed</summary>
        event EventHandler ActionChanged;
        #endregion

        #region Functions
        /// <summary>Raises an event for a changed property</summary>
        void RaiseChangeEvent();
        #endregion

        #region Properties
        /// <summary>Name of the Action</summary>
        string Name { get; }
        /// <summary>Information of the Action</summary>
        string Info { get; }
        /// <summary>Value of the Action</summary>
        string Value { get; }
        /// <summary>Does the Action used for validation need to be set when it is updated</summary>
        bool ValidationRequired { get; set; }
        #endregion

        #region Functions
        /// <summary>Resets the HasChanged property to false</summary>
        void ResetHasChanged();
        /// <summary>Sets the range maximum for the Action</summary>
        /// <param name="maxStepNum">The maximum step</param>
        void SetMaxStepNum(int maxStepNum);
        /// <summary>Sets the DIO config</summary>
        /// <param name="dioConfig">The DIO config</param>
        void SetDIOConfig(DIOConfig dioConfig);
        /// <summary>Duplicates the item</summary>
        /// <returns>The duplicated item</returns>
        IAction Duplicate();
        /// <summary>Sets the instrument settings</summary>
        /// <param name="settings">The instrument settings</param>
        /// <returns>The function success or error</returns>
        string SetInstrument(Instrument.GenericInstrument settings);
        #endregion
    }

    /// <summary>
    /// Contract for one step condition. Unlike actions and triggers, it carries the instrument
    /// Settings and accepts current and voltage ranges, because level conditions are checked
    /// against measured values whose limits depend on the active ranges. Call SetCurrentRange and
    /// SetVoltageRange again whenever the ranges change, or level validation works from stale
    /// limits.
    /// </summary>
    public interface ICondition
    {
        #region Events
        /// <summary>Event for when a read property has changed</summary>
        event EventHandler ConditionChanged;
        /// <summary>Event for when a property has changed</summary>
        event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Functions
        /// <summary>Raises an event for a changed property</summary>
        void RaiseChangeEvent();
        #endregion

        #region Properties
        /// <summary>Name of the Condition settings</summary>
        string Name { get; }
        /// <summary>Information of the Condition settings</summary>
        string Info { get; }
        /// <summary>Value of the Condition settings</summary>
        string Value { get; }
        /// <summary>Voltage for validation</summary>
        Instrument.GenericInstrument Settings { get; }
        /// <summary>Does the Action used for validation need to be set when it is updated</summary>
        bool ValidationRequired { get; set; }
        #endregion

        #region Functions
        /// <summary>Resets the HasChanged property to false</summary>
        void ResetHasChanged();
        /// <summary>Sets the Current Range</summary>
        /// <param name="range">The current range</param>
        void SetCurrentRange(CurrentRange range);
        /// <summary>Sets the Voltage Range</summary>
        /// <param name="range">The voltage range</param>
        void SetVoltageRange(VoltageRange range);
        /// <summary>Sets the DIO config</summary>
        /// <param name="dioConfig">The DIO config</param> 
        void SetDIOConfig(DIOConfig dioConfig);
        /// <summary>Duplicates the item</summary>
        /// <returns>The duplicated item</returns>
        ICondition Duplicate();
        /// <summary>Sets the instrument settings</summary>
        /// <param name="settings">The instrument settings</param>
        /// <returns>The function success or error</returns>
        string SetInstrument(Instrument.GenericInstrument settings);
        #endregion
    }

    /// <summary>
    /// Contract for the trigger that starts a sequence step. SetDIOConfig must be passed the
    /// sequence DIO configuration, because a DIO trigger can only use pins that configuration
    /// allows. SetInstrument returns a success or error string rather than throwing.
    /// </summary>
    public interface ISequenceTrigger
    {
        #region Events
        /// <summary>Event for when a property has changed</summary>
        event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Event for when a read property has changed</summary>
        event EventHandler TriggerChanged;
        #endregion

        #region Functions
        /// <summary>Raises an event for a changed property</summary>
        void RaiseChangeEvent();
        #endregion

        #region Properties
        /// <summary>Name of the Action</summary>
        string Name { get; }
        /// <summary>Information of the Action</summary>
        string Info { get; }
        /// <summary>Value of the Action</summary>
        string Value { get; }
        /// <summary>Does the Action used for validation need to be set when it is updated</summary>
        bool ValidationRequired { get; set; }
        #endregion

        #region Functions
        /// <summary>Resets the HasChanged property to false</summary>
        void ResetHasChanged();
        /// <summary>Sets the DIO config</summary>
        /// <param name="dioConfig">The DIO config</param>
        void SetDIOConfig(DIOConfig dioConfig);
        /// <summary>Duplicates the item</summary>
        /// <returns>The duplicated item</returns>
        ISequenceTrigger Duplicate();
        /// <summary>Opens all sub expanders</summary>
        /// <param name="open">True to open</param>
        void OpenAllExpanders(bool open);
        /// <summary>Sets the instrument settings</summary>
        /// <param name="settings">The instrument settings</param>
        /// <returns>The function success or error</returns>
        string SetInstrument(Instrument.GenericInstrument settings);
        #endregion
    }
}
