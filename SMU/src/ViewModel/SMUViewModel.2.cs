/*
 * View models that connect a setup screen to a current-sourcing measurement mode and its parts.
 * SourceCurrentViewModel wraps a SourceCurrent model and owns child view models for the source
 * shape, math and sorting. It listens to the model's PropertyChanged and translates model property
 * names into the names its bindings use, while its setters write straight through to the model.
 * The steady and pulse shape view models expose a shape's string-valued parameters, report range
 * errors per field through the string indexer, and forward range and power-limit changes to the
 * shape. Validation runs top-down through GetIsValid: each level appends its own segment to a
 * '>'-separated path and combines results with non-short-circuit &=, so every failing check adds
 * its message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows;
using Utility;

namespace SMU.ViewModel
{
	using Model;

	/// <summary>
	/// Exposes an SMUViewModel through VM; its indexer never reports a field error, and expander
	/// requests are forwarded to the wrapped view model.
	/// </summary>
	public class SMUViewModelHolder : ViewModelBase
	{
		private SMUViewModel vm;
		public SMUViewModelHolder(SMUViewModel vm)
		{
			this.vm = vm;
		}

		public override string this[string columnName]
		{
			get
			{
				return "";
			}
		}

		public SMUViewModel VM
		{
			get
			{
				return vm;
			}
		}

		public override void OpenAllExpanders(bool open)
		{
			VM.OpenAllExpanders(open);
		}
	}

	/// <summary>
	/// Same structure as SMUViewModelHolder: holds an SMUViewModel, reports no field errors of its
	/// own and forwards expander requests.
	/// </summary>
	public class SMUViewModelEditor : ViewModelBase
	{
		private SMUViewModel vm;
		public SMUViewModelEditor(SMUViewModel vm)
		{
			this.vm = vm;
		}

		public override string this[string columnName]
		{
			get
			{
				return "";
			}
		}

		public SMUViewModel VM
		{
			get
			{
				return vm;
			}
		}

		public override void OpenAllExpanders(bool open)
		{
			VM.OpenAllExpanders(open);
		}
	}

	/// <summary>
	/// Offers a fixed choice between no sorting and tolerance sorting for a mode, and writes the
	/// selected choice back into that mode.
	/// </summary>
	public class SortingViewModel : ViewModelBase
	{
		private ISortingViewModel sorting;
		private ObservableCollection<ISortingViewModel> items;

		private IManualSetupMode mode;

		/// <summary>
		/// Items always ends up with two entries, the none entry first and the tolerance entry
		/// second. Only the entry whose type matches the passed sorting wraps that object and
		/// becomes Sorting; the other wraps whatever mode.FindSorting returns for its type.
		/// </summary>
		public SortingViewModel(ISorting sorting, MeasurementType secondary, IManualSetupMode mode)
		{
			// The mode must be stored before anything assigns Sorting, because the Sorting setter
			// writes into mode.Sorting.
			this.mode = mode;

			Items = new ObservableCollection<ISortingViewModel>();

			// Exact type comparison: an instance of a type derived from SortingNone does not match
			// here and takes the else branch.
			if (sorting.GetType() == typeof(SortingNone))
			{
				Sorting = new SortingNoneViewModel(sorting as SortingNone);
				Items.Add(Sorting);
			}
			else
			{
				// Example: with a SortingTolerance passed in, item 0 is built from
				// mode.FindSorting(typeof(SortingNone)), and item 1 wraps the passed object and is
				// also the selected Sorting.
				Items.Add(new SortingNoneViewModel((SortingNone)mode.FindSorting(typeof(SortingNone))));
			}

			if (sorting.GetType() == typeof(SortingTolerance))
			{
				Sorting = new SortingToleranceViewModel(sorting as SortingTolerance);
				Items.Add(Sorting);
			}
			else
			{
				Items.Add(new SortingToleranceViewModel((SortingTolerance)mode.FindSorting(typeof(SortingTolerance))));
			}

			RaisePropertyChanged("Items");
		}

		public override string this[string columnName]
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Selecting an entry moves the validation subscription from the old entry to the new one
		/// and immediately replaces the mode's sorting with the entry's iSorting.
		/// </summary>
		public ISortingViewModel Sorting
		{
			get
			{
				return sorting;
			}
			set
			{
				if (sorting != null)
					sorting.IsValidChanged -= ViewModel_ValidationDone;
				sorting = value;
				sorting.IsValidChanged += ViewModel_ValidationDone;

				mode.Sorting = value.iSorting;
				RaisePropertyChanged("Sorting");
			}
		}

		public ObservableCollection<ISortingViewModel> Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
				RaisePropertyChanged("Items");
			}
		}

		/// <summary>
		/// Example: a path of "Setup&gt;" becomes "Setup&gt;Sorting&gt;" for both this view model's
		/// rules and the selected entry's messages; &amp;= still runs the second check when the
		/// first fails.
		/// </summary>
		public bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool result = true;

			path = path + "Sorting>";
			result &= CheckRules(ref ErrorMessages, path);

			result &= sorting.GetIsValid(ref ErrorMessages, path);
			return result;
		}
		public override void OpenAllExpanders(bool open)
		{
		}
	}
	/// <summary>
	/// Edits a SourceCurrent mode: string fields are read from and written to the model directly,
	/// and model notifications are mapped back to the bindable property names listed below.
	/// </summary>
	public class SourceCurrentViewModel : ManualSetupModeViewModel
	{
		private SourceCurrent mode;
		private SourceViewModel source;

		/// <summary>
		/// Mode is assigned first because it subscribes to model changes and because the Source
		/// setter reads Mode.Shape and Mode.Limit. Sorting receives the mode itself so that a
		/// chosen sorting is written back into it.
		/// </summary>
		public SourceCurrentViewModel(SourceCurrent mode)
		{
			Mode = mode;

			Source = new SourceViewModel(Mode);
			Math = new MathViewModel(Mode.Math, Mode);
			Sorting = new SortingViewModel(Mode.Sorting, Mode.SecondaryMeasurement, Mode);

			// The auto-minimum range pickers are shown only when the selected range is exactly the
			// auto range type.
			AutoMinCurrentRangeVisible = Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto);
			AutoMinVoltageRangeVisible = Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto);

			RaisePropertyChanged("VoltageRange");
			RaisePropertyChanged("CurrentRange");
			RaisePropertyChanged("AutoMinVoltageRangeVisible");
			RaisePropertyChanged("AutoMinCurrentRangeVisible");
			RaisePropertyChanged("AutoMinVoltageRange");
			RaisePropertyChanged("AutoMinCurrentRange");
		}

		/// <summary>
		/// Model property names do not all match the names bound here, so each relevant model name
		/// is translated to one or more view-model names.
		/// </summary>
		private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// always raise a chenge event on any property change
			RaiseChangeEvent();

			switch (e.PropertyName)
			{
				case "AllowedCurrentRanges":
					RaisePropertyChanged("CurrentRanges");
					break;
				case "AllowedVoltageRanges":
					RaisePropertyChanged("VoltageRanges");
					break;
				case "AllowedAutoCurrentRanges":
					RaisePropertyChanged("AutoCurrentRanges");
					break;
				case "AllowedAutoVoltageRanges":
					RaisePropertyChanged("AutoVoltageRanges");
					break;
				// A new current range recomputes the auto-minimum visibility and pushes the range
				// to the source shape with events raised, keeping shape limits in step with the
				// range.
				case "CurrentRange":
					AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
					Source.SetCurrentRange(CurrentRange, true);

					RaisePropertyChanged("CurrentRange");
					RaisePropertyChanged("AutoMinCurrentRangeVisible");
					break;
				case "VoltageRange":
					AutoMinVoltageRangeVisible = VoltageRange.GetType() == typeof(VoltageRangeAuto);
					Source.SetVoltageRange(VoltageRange, true);

					RaisePropertyChanged("VoltageRange");
					RaisePropertyChanged("AutoMinVoltageRangeVisible");
					break;
				case "AutoMinCurrentRange":
					RaisePropertyChanged("AutoMinCurrentRange");
					break;
				case "AutoMinVoltageRange":
					RaisePropertyChanged("AutoMinVoltageRange");
					break;
				// "Settings" refreshes every value field except DelayValue.
				case "Settings":
					RaisePropertyChanged("LimitValue");
					RaisePropertyChanged("OCPValue");
					RaisePropertyChanged("OVPValue");
					RaisePropertyChanged("OPPValue");
					RaisePropertyChanged("SlewRateValue");
					break;
				case "LimitValue":
					// The null-conditional call skips the update while Source is still unassigned,
					// as is the case until the constructor sets it.
					Source?.SetPowerLimit(Mode.Limit.Value);
					RaisePropertyChanged("LimitValue");
					break;
				// The model prefixes protection values with "Protection"; the bound names drop
				// that prefix.
				case "ProtectionOCPValue":
					RaisePropertyChanged("OCPValue");
					break;
				case "ProtectionOVPValue":
					RaisePropertyChanged("OVPValue");
					break;
				case "ProtectionOPPValue":
					RaisePropertyChanged("OPPValue");
					break;
				case "SlewRateValue":
					RaisePropertyChanged("SlewRateValue");
					break;
				case "DelayValue":
					RaisePropertyChanged("DelayValue");
					break;
			}

		}

		/// <summary>
		/// Returns an error text for a bound property name, or an empty string when the value is
		/// within its limits or the name is not checked here. GetIsValid feeds these names through
		/// ValidItem.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case "LimitValue":
						if (!Mode.Limit.IsValidValue(Mode.Limit.Value))
							return string.Format("Voltage Limit, please enter a value in the range: {0}", Mode.Limit.Limits);
						break;
					case "SlewRateValue":
						if (!Mode.SlewRate.IsValidValue(Mode.SlewRate.Value))
							return Mode.SlewRate.ErrorMessage;
						break;
					case "OCPValue":
						if (!Mode.Protection.OCP.IsValidValue(Mode.Protection.OCP.Value))
							return Mode.Protection.OCP.ErrorMessage;
						break;
					case "OVPValue":
						if (!Mode.Protection.OVP.IsValidValue(Mode.Protection.OVP.Value))
							return Mode.Protection.OVP.ErrorMessage;
						break;
					case "OPPValue":
						if (!Mode.Protection.OPP.IsValidValue(Mode.Protection.OPP.Value))
							return Mode.Protection.OPP.ErrorMessage;
						break;
					case "DelayValue":
						if (!Mode.Delay.IsValidValue(Mode.Delay.Value))
							return Mode.Delay.ErrorMessage;
						break;
				}
				return "";
			}
		}

		/// <summary>
		/// Every value property below follows one pattern: the getter reads the model's string, and
		/// the setter writes only when the text differs, then raises its own change notification.
		/// </summary>
		public string DelayValue
		{
			get
			{
				return Mode.Delay.Value;
			}
			set
			{
				if (DelayValue != value)
				{
					Mode.Delay.Value = value;
					RaisePropertyChanged("DelayValue");
				}
			}
		}
		public string SlewRateValue
		{
			get
			{
				return Mode.SlewRate.Value;
			}
			set
			{
				if (SlewRateValue != value)
				{
					Mode.SlewRate.Value = value;
					RaisePropertyChanged("SlewRateValue");
				}
			}
		}

		public string OCPValue
		{
			get
			{
				return Mode.Protection.OCP.Value;
			}
			set
			{
				if (OCPValue != value)
				{
					Mode.Protection.OCP.Value = value;
					RaisePropertyChanged("OCPValue");
				}
			}
		}

		public string OVPValue
		{
			get
			{
				return Mode.Protection.OVP.Value;
			}
			set
			{
				if (OVPValue != value)
				{
					Mode.Protection.OVP.Value = value;
					RaisePropertyChanged("OVPValue");
				}
			}
		}

		public string OPPValue
		{
			get
			{
				return Mode.Protection.OPP.Value;
			}
			set
			{
				if (OPPValue != value)
				{
					Mode.Protection.OPP.Value = value;
					RaisePropertyChanged("OPPValue");
				}
			}
		}
		public string LimitValue
		{
			get
			{
				return Mode.Limit.Value;
			}
			set
			{
				if (LimitValue != value)
				{
					Mode.Limit.Value = value;
					RaisePropertyChanged("LimitValue");
				}
			}
		}

		public ObservableCollection<MeasurementType> MeasurementTypes
		{
			get
			{
				return Mode.AllowedMeasurementTypes;
			}
			set
			{
				RaisePropertyChanged("MeasurementTypes");
			}
		}

		/// <summary>
		/// Same object as Mode, exposed through the general mode interface that the base class
		/// works with.
		/// </summary>
		public override IManualSetupMode ModeInterface
		{
			get
			{
				return mode;
			}
		}
		/// <summary>
		/// The handler is detached from the previous model first, so that model's later changes no
		/// longer reach this view model.
		/// </summary>
		public SourceCurrent Mode
		{
			get
			{
				return mode;
			}
			set
			{
				if (mode != null)
					mode.PropertyChanged -= Mode_PropertyChanged;
				mode = value;
				mode.PropertyChanged += Mode_PropertyChanged;

				RaiseChangeEvent();
				RaisePropertyChanged("Mode");
			}
		}

		public string Name
		{
			get
			{
				return SourceCurrent.Name;
			}
		}

		public string Info
		{
			get
			{
				return SourceCurrent.Info;
			}
		}

		/// <summary>
		/// Change tracking is left entirely to the model's Changed().
		/// </summary>
		public override bool HasChanges
		{
			get
			{
				return Mode.Changed();
			}
		}
		public override string Value
		{
			get
			{
				return string.Format("{0}", SourceCurrent.Name);
			}
		}

		public ObservableCollection<CurrentRange> CurrentRanges
		{
			get
			{
				return Mode.AllowedCurrentRanges;
			}
		}
		public ObservableCollection<CurrentRange> AutoCurrentRanges
		{
			get
			{
				return Mode.AllowedAutoCurrentRanges;
			}
		}
		/// <summary>
		/// Setting the range copies the auto-minimum's Min into the new range's AutoMinLimit when
		/// the new range is the auto type, then updates the model, the picker visibility and the
		/// source shape, and asks the model to revalidate.
		/// </summary>
		public CurrentRange CurrentRange
		{
			get
			{
				return Mode.CurrentRange;
			}
			set
			{
				// Example: choosing the auto range while AutoMinCurrentRange holds a range with
				// Min x sets the auto range's AutoMinLimit to x before it is stored; a non-auto
				// range is stored unchanged.
				if (AutoMinCurrentRange != null && value.GetType() == typeof(CurrentRangeAuto))
				{
					value.AutoMinLimit = AutoMinCurrentRange.Min;
				}

				Mode.CurrentRange = value;
				AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);
				Source.SetCurrentRange(value, true);

				RaisePropertyChanged("CurrentRange");
				RaisePropertyChanged("AutoMinCurrentRangeVisible");
				Mode.RaiseValidationRequired();
			}
		}
		/// <summary>
		/// Changing the minimum does not touch the selected range's AutoMinLimit; that copy happens
		/// only when CurrentRange is assigned again. It does re-apply the present CurrentRange to
		/// Mode.Limit.
		/// </summary>
		public CurrentRange AutoMinCurrentRange
		{
			get
			{
				return Mode.AutoMinCurrentRange;
			}
			set
			{
				Mode.AutoMinCurrentRange = value;
				Mode.Limit.SetCurrentRange(CurrentRange, true);
				RaisePropertyChanged("AutoMinCurrentRange");
			}
		}
		/// <summary>
		/// Private setter: set by the constructor, the CurrentRange setter and the model handler,
		/// each from the exact type of the current range.
		/// </summary>
		public bool AutoMinCurrentRangeVisible { get; private set; }

		public ObservableCollection<VoltageRange> VoltageRanges
		{
			get
			{
				return Mode.AllowedVoltageRanges;
			}
		}
		public ObservableCollection<VoltageRange> AutoVoltageRanges
		{
			get
			{
				return Mode.AllowedAutoVoltageRanges;
			}
		}
		/// <summary>
		/// Mirrors CurrentRange for voltage: copies the auto-minimum's Min when the auto type is
		/// chosen, updates the model, the visibility and the source shape, and requests
		/// revalidation.
		/// </summary>
		public VoltageRange VoltageRange
		{
			get
			{
				return Mode.VoltageRange;
			}
			set
			{
				if (AutoMinVoltageRange != null && value.GetType() == typeof(VoltageRangeAuto))
				{
					value.AutoMinLimit = AutoMinVoltageRange.Min;
				}

				Mode.VoltageRange = value;
				AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);
				Source.SetVoltageRange(value, true);

				RaisePropertyChanged("VoltageRange");
				RaisePropertyChanged("AutoMinVoltageRangeVisible");
				Mode.RaiseValidationRequired();
			}
		}
		/// <summary>
		/// Stores the new minimum in the model and re-sends the present voltage range to the source
		/// shape.
		/// </summary>
		public VoltageRange AutoMinVoltageRange
		{
			get
			{
				return Mode.AutoMinVoltageRange;
			}
			set
			{
				Mode.AutoMinVoltageRange = value;
				Source.SetVoltageRange(VoltageRange, true);
				RaisePropertyChanged("AutoMinVoltageRange");
			}
		}
		public bool AutoMinVoltageRangeVisible { get; private set; }

		/// <summary>
		/// Swapping the source detaches the old one's validation handler and clears its rules, then
		/// ties the model's Shape to the new source's shape and passes it the current power limit.
		/// </summary>
		public SourceViewModel Source
		{
			get
			{
				return source;
			}
			set
			{
				if (source != null)
				{
					source.IsValidChanged -= ViewModel_ValidationDone;
					source.ClearRules();
				}
				source = value;
				Mode.Shape = source.Shape;
				source.SetPowerLimit(Mode.Limit.Value);
				source.IsValidChanged += ViewModel_ValidationDone;
				RaisePropertyChanged("Source");
			}
		}

		/// <summary>
		/// Source-current setups are never built as a sequence, so the flag is cleared before the
		/// model is serialised; ModeFileBuilder may add to the shared lists.
		/// </summary>
		public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
		{
			sequence = false;
			return ModeFileBuilder.BuildFile(Mode, ref lists);
		}

		//Validations
		public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
		{
			bool result = true;

			// Example: "Setup>" becomes "Setup>Source Current>", and the source, math and sorting
			// view models each append their own segment after it.
			path = path + "Source Current>";
			result &= CheckRules(ref ErrorMessages, path);

			result &= Source.GetIsValid(ref ErrorMessages, path);
			result &= Math.GetIsValid(ref ErrorMessages, path);
			result &= Sorting.GetIsValid(ref ErrorMessages, path);

			// Each name goes through ValidItem, which is given the same names the indexer checks.
			result &= ValidItem("LimitValue", ref ErrorMessages, path);
			result &= ValidItem("SlewRateValue", ref ErrorMessages, path);
			result &= ValidItem("OCPValue", ref ErrorMessages, path);
			result &= ValidItem("OVPValue", ref ErrorMessages, path);
			result &= ValidItem("OPPValue", ref ErrorMessages, path);
			result &= ValidItem("DelayValue", ref ErrorMessages, path);

			return result;
		}

		/// <summary>
		/// Expander state is applied to this view model and then passed down to the source view
		/// model.
		/// </summary>
		public override void OpenAllExpanders(bool open)
		{
			base.OpenAllExpanders(open);

			Source.OpenAllExpanders(open);
		}

	}

	/// <summary>
	/// Edits a steady source shape (level, measurement count and timing) and lets listeners know
	/// through SourceShapeChanged whenever a change event is raised.
	/// </summary>
	public class SteadySourceShapeViewModel : ViewModelBase, ISourceShapeViewModel
	{
		private SteadySourceShape shape;
		private bool expanderLevel;

		public SteadySourceShapeViewModel(SteadySourceShape shape)
		{
			Shape = shape;
		}



		public event EventHandler SourceShapeChanged;

		/// <summary>
		/// Every change event is also reported as a shape change, after the base class has handled
		/// it.
		/// </summary>
		public override void RaiseChangeEvent()
		{
			base.RaiseChangeEvent();
			SourceShapeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Translates shape notifications into refreshes of the bound fields; other property names
		/// are ignored.
		/// </summary>
		private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Value":
					RaisePropertyChanged("ShapeLevelValue");
					RaisePropertyChanged("ShapeMeasCountValue");
					RaisePropertyChanged("ShapeTimingValue");
					break;
				// A "Number" change affects only the timing field.
				case "Number":
					RaisePropertyChanged("ShapeTimingValue");
					break;
				case "Settings":
					RaisePropertyChanged("ShapeLevelValue");
					RaisePropertyChanged("ShapeMeasCountValue");
					RaisePropertyChanged("ShapeTimingValue");
					break;
			}
		}

		/// <summary>
		/// Example: a level outside Shape.Level's limits yields a message that quotes those limits;
		/// a valid value or an unchecked name yields an empty string.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case "ShapeLevelValue":
						if (!Shape.Level.IsValidValue(ShapeLevelValue))
							return string.Format("Steady Source Level, please enter a value in the range: {0}", Shape.Level.Limits);
						break;
					case "ShapeMeasCountValue":
						if (!Shape.MeasCount.IsValidValue(ShapeMeasCountValue))
							return string.Format("Measurement Count, please enter a value in the range: {0}", Shape.MeasCount.Limits);
						break;
					case "ShapeTimingValue":
						if (!Shape.Timing.IsValidValue(ShapeTimingValue))
							return string.Format("Measurement Timing, please enter a value in the range: {0}", Shape.Timing.Limits);
						break;
				}
				return "";
			}
		}

		/// <summary>
		/// The three shape fields share one pattern: the getter reads the shape's string, and the
		/// setter writes only when the text differs.
		/// </summary>
		public string ShapeLevelValue
		{
			get
			{
				return Shape.Level.Value;
			}
			set
			{
				if (ShapeLevelValue != value)
				{
					Shape.Level.Value = value;
					RaisePropertyChanged("ShapeLevelValue");
				}
			}
		}

		public string ShapeMeasCountValue
		{
			get
			{
				return Shape.MeasCount.Value;
			}
			set
			{
				if (ShapeMeasCountValue != value)
				{
					Shape.MeasCount.Value = value;
					RaisePropertyChanged("ShapeMeasCountValue");
				}
			}
		}
		public string ShapeTimingValue
		{
			get
			{
				return Shape.Timing.Value;
			}
			set
			{
				if (ShapeTimingValue != value)
				{
					Shape.Timing.Value = value;
					RaisePropertyChanged("ShapeTimingValue");
				}
			}
		}

		public bool ExpanderLevel
		{
			get
			{
				return expanderLevel;
			}
			set
			{
				expanderLevel = value;
				RaisePropertyChanged("ExpanderLevel");
			}
		}

		/// <summary>
		/// Replacing the shape moves the PropertyChanged subscription from the previous shape to
		/// the new one.
		/// </summary>
		public SteadySourceShape Shape
		{
			get
			{
				return shape;
			}
			set
			{
				if (shape != null)
					shape.PropertyChanged -= Shape_PropertyChanged;
				shape = value;
				shape.PropertyChanged += Shape_PropertyChanged;

				RaisePropertyChanged("Shape");
			}
		}

		/// <summary>
		/// The interface-typed setter accepts only an exact SteadySourceShape; any other shape type
		/// is ignored and the current shape stays.
		/// </summary>
		public ISourceShape ExtShape
		{
			get
			{
				return shape;
			}
			set
			{
				if (value.GetType() == typeof(SteadySourceShape))
				{
					Shape = (SteadySourceShape)value;
				}
			}
		}

		//Validations
		public bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			// Appends "Steady>" to the path, then checks the rules and the three shape fields,
			// reporting every failing one.
			bool result = true;

			path = path + "Steady>";
			result &= CheckRules(ref ErrorMessages, path);

			result &= ValidItem("ShapeLevelValue", ref ErrorMessages, path);
			result &= ValidItem("ShapeMeasCountValue", ref ErrorMessages, path);
			result &= ValidItem("ShapeTimingValue", ref ErrorMessages, path);

			return result;

		}

		/// <summary>
		/// The range and power-limit calls pass straight through to the wrapped shape via its
		/// interface, which decides how its limits change.
		/// </summary>
		public void SetCurrentRange(CurrentRange range, bool raiseEvents)
		{
			ExtShape.SetCurrentRange(range, raiseEvents);
		}
		public void SetVoltageRange(VoltageRange range, bool raiseEvents)
		{
			ExtShape.SetVoltageRange(range, raiseEvents);
		}
		public void SetPowerLimit(string value)
		{
			ExtShape.SetPowerLimit(value);
		}
		/// <summary>
		/// The level section is the only expander this view model controls.
		/// </summary>
		public override void OpenAllExpanders(bool open)
		{
			ExpanderLevel = open;
		}
	}

	/// <summary>
	/// Edits a pulsed source shape: two levels, measurement count, number of shapes and two
	/// timings, with the same change reporting and forwarding as the steady shape view model.
	/// </summary>
	public class PulseSourceShapeViewModel : ViewModelBase, ISourceShapeViewModel
	{
		private PulseSourceShape shape;

		public PulseSourceShapeViewModel(PulseSourceShape shape)
		{
			Shape = shape;
		}


		public event EventHandler SourceShapeChanged;

		public override void RaiseChangeEvent()
		{
			base.RaiseChangeEvent();
			SourceShapeChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A "Value" change refreshes only the two levels; "Settings" refreshes all six
				// fields.
				case "Value":
					RaisePropertyChanged("ShapeLevel1Value");
					RaisePropertyChanged("ShapeLevel2Value");
					break;
				case "Settings":
					RaisePropertyChanged("ShapeLevel1Value");
					RaisePropertyChanged("ShapeLevel2Value");
					RaisePropertyChanged("ShapeMeasCountValue");
					RaisePropertyChanged("ShapeNumberOfShapesValue");
					RaisePropertyChanged("ShapeTiming1Value");
					RaisePropertyChanged("ShapeTiming2Value");
					break;
			}
		}

		/// <summary>
		/// Each of the six fields is checked against its own parameter's limits, and the message
		/// quotes that range.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case "ShapeLevel1Value":
						if (!Shape.Level1.IsValidValue(ShapeLevel1Value))
							return string.Format("Pulsed Source Level 1, please enter a value in the range: {0}", Shape.Level1.Limits);
						break;
					case "ShapeLevel2Value":
						if (!Shape.Level2.IsValidValue(ShapeLevel2Value))
							return string.Format("Pulsed Source Level 2, please enter a value in the range: {0}", Shape.Level2.Limits);
						break;
					case "ShapeMeasCountValue":
						if (!Shape.MeasCount.IsValidValue(ShapeMeasCountValue))
							return string.Format("Measurement Count, please enter a value in the range: {0}", Shape.MeasCount.Limits);
						break;
					case "ShapeNumberOfShapesValue":
						if (!Shape.NumberOfShapes.IsValidValue(ShapeNumberOfShapesValue))
							return string.Format("Number of Shapes, please enter a value in the range: {0}", Shape.NumberOfShapes.Limits);
						break;
					case "ShapeTiming1Value":
						if (!Shape.Timing1.IsValidValue(ShapeTiming1Value))
							return string.Format("Measurement Timing 1, please enter a value in the range: {0}", Shape.Timing1.Limits);
						break;
					case "ShapeTiming2Value":
						if (!Shape.Timing2.IsValidValue(ShapeTiming2Value))
							return string.Format("Measurement Timing 2, please enter a value in the range: {0}", Shape.Timing2.Limits);
						break;
				}
				return "";
			}
		}





		/// <summary>
		/// The six pulse fields share the write-only-on-difference pattern used by the steady
		/// shape.
		/// </summary>
		public string ShapeLevel1Value
		{
			get
			{
				return Shape.Level1.Value;
			}
			set
			{
				if (ShapeLevel1Value != value)
				{
					Shape.Level1.Value = value;
					RaisePropertyChanged("ShapeLevel1Value");
				}
			}
		}

		public string ShapeLevel2Value
		{
			get
			{
				return Shape.Level2.Value;
			}
			set
			{
				if (ShapeLevel2Value != value)
				{
					Shape.Level2.Value = value;
					RaisePropertyChanged("ShapeLevel2Value");
				}
			}
		}

		public string ShapeMeasCountValue
		{
			get
			{
				return Shape.MeasCount.Value;
			}
			set
			{
				if (ShapeMeasCountValue != value)
				{
					Shape.MeasCount.Value = value;
					RaisePropertyChanged("ShapeMeasCountValue");
				}
			}
		}

		public string ShapeNumberOfShapesValue
		{
			get
			{
				return Shape.NumberOfShapes.Value;
			}
			set
			{
				if (ShapeNumberOfShapesValue != value)
				{
					Shape.NumberOfShapes.Value = value;
					RaisePropertyChanged("ShapeNumberOfShapesValue");
				}
			}
		}

		public string ShapeTiming1Value
		{
			get
			{
				return Shape.Timing1.Value;
			}
			set
			{
				if (ShapeTiming1Value != value)
				{
					Shape.Timing1.Value = value;
					RaisePropertyChanged("ShapeTiming1Value");
				}
			}
		}
		public string ShapeTiming2Value
		{
			get
			{
				return Shape.Timing2.Value;
			}
			set
			{
				if (ShapeTiming2Value != value)
				{
					Shape.Timing2.Value = value;
					RaisePropertyChanged("ShapeTiming2Value");
				}
			}
		}

		public PulseSourceShape Shape
		{
			get
			{
				return shape;
			}
			set
			{
				if (shape != null)
					shape.PropertyChanged -= Shape_PropertyChanged;
				shape = value;
				shape.PropertyChanged += Shape_PropertyChanged;

				RaisePropertyChanged("Shape");
			}
		}

		public ISourceShape ExtShape
		{
			get
			{
				return shape;
			}
			set
			{
				// Only an exact PulseSourceShape is accepted through the interface; other shape
				// types leave the current shape in place.
				if (value.GetType() == typeof(PulseSourceShape))
				{
					Shape = (PulseSourceShape)value;
				}
			}
		}

		//Validations
		public bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool result = true;

			// Appends "Pulse>" to the path, then checks the rules and all six fields, reporting
			// every failing one.
			path = path + "Pulse>";
			result &= CheckRules(ref ErrorMessages, path);

			result &= ValidItem("ShapeLevel1Value", ref ErrorMessages, path);
			result &= ValidItem("ShapeLevel2Value", ref ErrorMessages, path);
			result &= ValidItem("ShapeMeasCountValue", ref ErrorMessages, path);
			result &= ValidItem("ShapeNumberOfShapesValue", ref ErrorMessages, path);
			result &= ValidItem("ShapeTiming1Value", ref ErrorMessages, path);
			result &= ValidItem("ShapeTiming2Value", ref ErrorMessages, path);

			return result;

		}

		public void SetCurrentRange(CurrentRange range, bool raiseEvents)
		{
			ExtShape.SetCurrentRange(range, raiseEvents);
		}
		public void SetVoltageRange(VoltageRange range, bool raiseEvents)
		{
			ExtShape.SetVoltageRange(range, raiseEvents);
		}
		public void SetPowerLimit(string value)
		{
			ExtShape.SetPowerLimit(value);
		}
		public override void OpenAllExpanders(bool open)
		{
			//nothing here. just implementation if zero objects
		}

	}
}
