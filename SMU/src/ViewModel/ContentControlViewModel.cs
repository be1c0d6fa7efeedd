using SMU.Model;
using SMU.Model.EasySetup;
using SMU.ViewModel.EasySetup;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel
{
    /// <summary>
    /// A structure denoting the communication test arguments.
    /// </summary>
    internal struct COMTestArguments
    {
        /// <summary>
        /// The number of points to send/receive in a single command.
        /// </summary>
        public int points;

        /// <summary>
        /// The COM port to test.
        /// </summary>
        public string port;

        /// <summary>
        /// True to test sending; false to test receiving.
        /// </summary>
        public bool send;

        /// <summary>
        /// True to test at the fastest possible speed; otherwise, go speed.
        /// </summary>
        public bool speedTest;
    }

    /// <summary>
    /// Provides an interface for all detail summary view models to implement, such as the visual details for math and sorting, or source function views.
    /// </summary>
    public interface IDetails
    {
        /// <summary>
        /// Gets the summary information to be displayed on the front-most screen within a step or the overall equipment setup.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Clears the validation rules.
        /// </summary>
        public void ClearRules();

        /// <summary>
        /// Checks the validation rules.
        /// </summary>
        /// <param name="errorMessages">Any errors encountered during validation.</param>
        /// <param name="path">The path to validate under.</param>
        /// <returns>True if the validation succeeds; false on validation failure.</returns>
        public bool CheckRules(ref List<string> errorMessages, string path);

        /// <summary>
        /// Performs validation.
        /// </summary>
        /// <param name="errorMessages">Any errors encountered during validation.</param>
        /// <param name="path">The path to validate under.</param>
        /// <param name="number">The index of the current object being validated, e.g. 1, 5 or 8.</param>
        /// <returns>True if the validation succeeds; false otherwise.</returns>
        public bool GetIsValid(ref List<string> errorMessages, string path, int number);
    }

    /// <summary>
    /// Provides an interface for the view model for the step setup in manual mode, composing a collection of viewmodels for inputs, math, sorting and sweep.
    /// </summary>
    public interface IManualSetupViewModel
    {
        /// <summary>
        /// Event which is triggered when the overall view model changes.
        /// </summary>
        public event EventHandler ViewModelChanged;

        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Gets or sets the underlying model interface.
        /// </summary>
        public IManualSetupMode ModeInterface { get; set; }

        /// <summary>
        /// Gets the summary information to be displayed on the front-most screen within a step or the overall equipment setup.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets whether this view model has changed.
        /// </summary>
        public bool HasChanges { get; }

        /// <summary>
        /// Gets the binary data associated with the manual settings.
        /// </summary>
        /// <returns>The binary data.</returns>
        /// <param name="lists"/>
        /// <param name="sequence"/>
        public byte[] GetBinary(ref ListGroup lists, ref bool sequence);

        /// <summary>
        /// Resets the flag which determines whether this view model has changed.
        /// </summary>
        public void ResetHasChanged();

        /// <summary>
        /// Gets whether the current manual setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <param name="number">A unique number to identify validation for a specific object.</param>
        /// <returns>True if the manual settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// Provides an interface for a math view model to implement.
    /// </summary>
    public interface IMathViewModel
    {
        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Gets the summary information.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the summary information to be displayed on the front-most screen within a step or the overall equipment setup.
        /// </summary>
        public string Info { get; }

        /// <summary>
        /// Gets the detailed information description.
        /// </summary>
        public string FullInfo { get; }

        /// <summary>
        /// Gets the underlying model interface.
        /// </summary>
        public IMath iMath { get; }

        /// <summary>
        /// Gets whether the current math setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <returns>True if the math settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// Provides an interface for a sorting view model to implement.
    /// </summary>
    public interface ISortingViewModel
    {
        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Gets the summary information.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the summary information to be displayed on the front-most screen within a step or the overall equipment setup.
        /// </summary>
        public string Info { get; }

        /// <summary>
        /// Gets the detailed information description.
        /// </summary>
        public string FullInfo { get; }

        /// <summary>
        /// Gets the underlying model interface.
        /// </summary>
        public ISorting iSorting { get; }

        /// <summary>
        /// Gets whether the current sweep setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <returns>True if the sweep settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// Provides an interface for the main source functions, such as Fixed, List, Sweep or Pulse.
    /// </summary>
    public interface ISourceShapeViewModel
    {
        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Event which is triggered when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event which is triggered when the shape setup has been changed.
        /// </summary>
        public event EventHandler SourceShapeChanged;

        /// <summary>
        /// Gets or sets the underlying model interface.
        /// </summary>
        public ISourceShape ExtShape { get; set; }

        /// <summary>
        /// Gets whether the current source shape setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <returns>True if the math settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Clears the validation rules.
        /// </summary>
        public void ClearRules();

        /// <summary>
        /// Sets the current range.
        /// </summary>
        /// <param name="range">The current range.</param>
        /// <param name="raiseEvents">True to raise events.</param>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents);

        /// <summary>
        /// Sets the voltage range.
        /// </summary>
        /// <param name="range">The voltage range.</param>
        /// <param name="raiseEvents">True to raise events.</param>
        public void SetVoltageRange(VoltageRange range, bool raiseEvents);

        /// <summary>
        /// Sets the power limit.
        /// </summary>
        /// <param name="value">The power limit.</param>
        public void SetPowerLimit(string value);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }

    /// <summary>
    /// Provides an interface for the source sweep view model to implement.
    /// </summary>
    public interface ISweepShapeViewModel
    {
        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Event which is triggered when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the name of the sweep shape.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the summary information to be displayed on the front-most screen within a step or the overall equipment setup.
        /// </summary>
        public string Info { get; }

        /// <summary>
        /// Gets the detailed information description.
        /// </summary>
        public string FullInfo { get; }

        /// <summary>
        /// Gets the underlying model interface.
        /// </summary>
        public ISweepShape iSweepShape { get; }

        /// <summary>
        /// Gets the sweep plot model.
        /// </summary>
        public OxyPlot.PlotModel PlotModel { get; }

        /// <summary>
        /// Gets whether the current source sweep setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <returns>True if the math settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Clears the validation rules.
        /// </summary>
        public void ClearRules();

        /// <summary>
        /// Sets the current range.
        /// </summary>
        /// <param name="range">The current range.</param>
        /// <param name="raiseEvents">True to raise events.</param>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents);

        /// <summary>
        /// Sets the voltage range.
        /// </summary>
        /// <param name="range">The voltage range.</param>
        /// <param name="raiseEvents">True to raise events.</param>
        public void SetVoltageRange(VoltageRange range, bool raiseEvents);

        /// <summary>
        /// Sets the power limit.
        /// </summary>
        /// <param name="value">The power limit.</param>
        public void SetPowerLimit(string value);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }

    /// <inheritdoc/>
    public delegate void IsValidChangedHandler(object sender, ViewModelUIValidationEventArgs data);

    /// <summary>
    /// Provides an interface for a view model to implement to trigger validation.
    /// </summary>
    public interface IViewModelUIRule
    {
        /// <summary>
        /// Event to be raised once validation has completed.
        /// </summary>
        public event ViewModelValidationHandler ValidationDone;
    }

    /// <inheritdoc/>
    public delegate void ViewModelValidationHandler(object sender, ViewModelUIValidationEventArgs e);
}

namespace SMU.ViewModel.EasySetup
{
    /// <summary>
    /// Provides an interface for the view model which handles the easy setup mode.
    /// </summary>
    public interface IEasySetupViewModel
    {
        /// <summary>
        /// Event which is triggered when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event which is triggered when the view model has been validated.
        /// </summary>
        public event IsValidChangedHandler IsValidChanged;

        /// <summary>
        /// Gets or sets the underlying model interface.
        /// </summary>
        public IEasySetup EasySetupInterface { get; set; }

        /// <summary>
        /// Gets or sets whether changed have been made and saving is required.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Gets the manual setup view model for the current mode.
        /// </summary>
        /// <param name="sequence">True if manual setup is used in sequence mode. True will hide some options.</param>
        /// <param name="settings">Settings used to query the instrument.</param>
        /// <returns>The manual mode view model.</returns>
        public IManualSetupViewModel GetModeViewModel(bool sequence, Instrument.GenericInstrument settings);

        /// <summary>
        /// Clears the validation rules within this view model.
        /// </summary>
        public void ClearRules();

        /// <summary>
        /// Gets whether the current mode setup is valid.
        /// </summary>
        /// <param name="ErrorMessages">Any error messages as a result of validation failure.</param>
        /// <param name="path">The current executing path for error debugging.</param>
        /// <returns>True if the mode settings are valid; false otherwise.</returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Opens or closes all sub expanders.
        /// </summary>
        /// <param name="open">True to open; false to close.</param>
        public void OpenAllExpanders(bool open);
    }
}
