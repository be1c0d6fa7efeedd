using Instrument;
using SMU.Model;
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model wrapping an IAction. UpdateStepReferences takes two parallel lists, where the
    /// entry at index i of newNumbers replaces the entry at index i of currentNumbers, so both must
    /// be the same length. Call it after steps are renumbered, or step-jump actions point at stale
    /// steps.
    /// </summary>
    public interface IActionViewModel
    {
        /// <summary>Name of the Action</summary>
        string Name { get; }
        /// <summary>Information of the Action</summary>
        string Info { get; }
        /// <summary>Value of the Action</summary>
        string Value { get; }
        /// <summary>Full information of the Action</summary>
        string FullInfo { get; }

        /// <summary>Gets the underlying Action interface</summary>
        IAction iAction { get; }
        /// <summary>Updates the step references</summary>
        /// <param name="currentNumbers">The current steps</param>
        /// <param name="newNumbers">The new steps</param>
        void UpdateStepReferences(List<int> currentNumbers, List<int> newNumbers);
        /// <summary>Gets whether the current Action setup is valid</summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure</param>
        /// <param name="path">The current executing path for error debugging</param>
        /// <returns>True if the Action settings are valid; false otherwise</returns>
        bool GetIsValid(ref List<string> ErrorMessages, string path);
        /// <summary>Event which is triggered when the view model has been validated</summary>
        event IsValidChangedHandler IsValidChanged;
        /// <summary>Opens all sub expanders</summary>
        /// <param name="open">True to open; false to close</param>
        void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// View model wrapping an ICondition. GetIsValid adds errors to the shared list under the given
    /// path, so results from several conditions collect in one report.
    /// </summary>
    public interface IConditionViewModel
    {
        /// <summary>Event which is triggered when the view model has been validated</summary>
        event IsValidChangedHandler IsValidChanged;
        /// <summary>Name of the Condition settings</summary>
        string Name { get; }
        /// <summary>Information of the Condition settings</summary>
        string Info { get; }
        /// <summary>Value of the Action</summary>
        string Value { get; }
        /// <summary>Full information of the Action</summary>
        string FullInfo { get; }

        /// <summary>Gets the underlying Condition interface</summary>
        ICondition iCondition { get; }
        /// <summary>Gets whether the current Condition setup is valid</summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure</param>
        /// <param name="path">The current executing path for error debugging</param>
        /// <returns>True if the Condition settings are valid; false otherwise</returns>
        bool GetIsValid(ref List<string> ErrorMessages, string path);
        /// <summary>Opens all sub expanders</summary>
        /// <param name="open">True to open; false to close</param>
        void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// View model wrapping an ISequenceTrigger. Its validation and expander calls mirror those of
    /// the action and condition view models, so a step can treat all three uniformly.
    /// </summary>
    public interface ISequenceTriggerViewModel
    {
        /// <summary>Event which is triggered when the view model has been validated</summary>
        event IsValidChangedHandler IsValidChanged;
        /// <summary>Name of the Action</summary>
        string Name { get; }
        /// <summary>Information of the Action</summary>
        string Info { get; }
        /// <summary>Full information of the Action</summary>
        string FullInfo { get; }
        /// <summary>Updates the value settings</summary>
        string Value { get; }

        /// <summary>Gets the underlying Action interface</summary>
        ISequenceTrigger iTrigger { get; }
        /// <summary>Gets whether the current Action setup is valid</summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure</param>
        /// <param name="path">The current executing path for error debugging</param>
        /// <returns>True if the Action settings are valid; false otherwise</returns>
        bool GetIsValid(ref List<string> ErrorMessages, string path);
        /// <summary>Opens all sub expanders</summary>
        /// <param name="open">True to open; false to close</param>
        void OpenAllExpanders(bool open);
    }
}
