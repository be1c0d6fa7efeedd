/*
 * Models a source output that steps through a list of levels. It holds the points together with
 * the shared ranges, timing, repeat count and trigger used to build and check them. Each point's
 * and child's PropertyChanged events are re-raised as this shape's own, so one listener sees edits
 * anywhere in the list. LoadPoints and AddPoint build points from the stored type, ranges, flags,
 * settings and mode, and the Set methods push new ranges, limits and instrument settings down to
 * existing points. While the inherited initialise flag is set, most setters stay silent and the
 * Points getter hands out an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Instrument;

namespace SMU.Model
{
    public class ListSourceShape : Shape, ISourceShape
    {
        #region Parameters
        private string listName;
        private ITrigger trigger;
        /// <summary>
        /// Filled by BuildTriggerList with one instance per supported trigger type; the Trigger
        /// setter stores one of these instances or null, not the caller's object.
        /// </summary>
        internal List<ITrigger> allowedTriggers;
        private CurrentRange currentRange;
        private VoltageRange voltageRange;
        private string powerLimit;
        private ObservableCollection<ListPoint> points;
        private MeasurePeriod timing;
        private NumberCount numberOfShapes;
        private readonly bool allowNegative;
        private readonly bool allowZero;
        private GenericInstrument settings;
        #endregion

        #region Construction
        public ListSourceShape(MeasurementType type, NumberCount numberOfShapes, CurrentRange currentRange, VoltageRange voltageRange, MeasurePeriod timing, MeasurementCount measCount, ITrigger trigger, string listName, CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            this.settings = settings;
            this.allowNegative = allowNegative;
            this.allowZero = allowZero;
            this.listName = listName;
            this.currentRange = currentRange;
            this.voltageRange = voltageRange;
            this.powerLimit = powerLimit;
            this.Type = type;

            // The shape starts with no points; the collection holds nothing until LoadPoints or
            // AddPoint fills it.
            List<ListPoint> defaultList = new List<ListPoint>(100000);
            Points = new ObservableCollection<ListPoint>(defaultList);
            // NumberOfShapes and Timing go through their setters so that their PropertyChanged
            // handlers are attached from the start.
            this.NumberOfShapes = numberOfShapes;
            Timing = timing;
            // The trigger list must exist before Trigger is set, because the setter looks the
            // value up in AllowedTriggers; without it FindTrigger would iterate a null list.
            BuildTriggerList();
            Trigger = trigger;
        }

        /// <summary>
        /// Keeps per-point subscriptions in step with the collection: removed points are unhooked,
        /// and added points get ModelChanged wired to the inherited ChildPropertyChanged plus
        /// PropertyChanged. Points already in a collection when it is assigned to Points are not
        /// hooked here, since this handler only sees later changes.
        /// </summary>
        private void Points_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ListPoint point in e.OldItems)
                {
                    point.ModelChanged -= ChildPropertyChanged;
                    point.PropertyChanged -= Point_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (ListPoint point in e.NewItems)
                {
                    point.ModelChanged += ChildPropertyChanged;
                    point.PropertyChanged += Point_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A level change also announces PowerLimitValue, because the highest level, and so the
        /// point that supplies the power limit value, may now be a different point.
        /// </summary>
        private void Point_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("PowerLimitValue", !initialise, !initialise);
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        private void Timing_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        private void NumberOfShapes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }
        #endregion

        #region Properties
        public GenericInstrument Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Returns the text of the point with the highest Level, or an empty string when there are
        /// no points. The comparison is strict, so on a tie the earliest point wins: levels 1, 3,
        /// 3, 2 give the Value of the second point.
        /// </summary>
        public override string PowerLimitValue
        {
            get
            {
                if (Points.Count > 0)
                {
                    double level = Points[0].Level;
                    string value = Points[0].Value;
                    foreach (ListPoint point in Points)
                    {
                        if (point.Level > level)
                        {
                            level = point.Level;
                            value = point.Value;
                        }
                    }

                    return value;
                }

                return "";
            }
        }

        public string ListName
        {
            get { return listName; }
            set
            {
                listName = value;
                if (!initialise)
                {
                    RaisePropertyChanged("ListName");
                    RaiseChangeEvent();
                }
            }
        }

        public string Info
        {
            get { return "Source level is swept through a list of levels"; }
        }

        public MeasurementType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// During init each call returns a new empty collection instead of the stored one, so
        /// anything added to that returned object is not kept; outside init the stored collection
        /// is returned.
        /// </summary>
        public ObservableCollection<ListPoint> Points
        {
            get
            {
                if (initialise)
                {
                    return new ObservableCollection<ListPoint>();
                }

                return points;
            }
            set
            {
                if (points != null)
                {
                    points.CollectionChanged -= Points_CollectionChanged;

                }
                points = value;

                points.CollectionChanged += Points_CollectionChanged;
                if (!initialise)
                {
                    RaisePropertyChanged("Points");
                    RaiseChangeEvent();
                }
            }
        }

        /// <summary>
        /// Stores the allowed trigger whose runtime type matches the value, or null when none does,
        /// so any TriggerLevel instance selects the one held in AllowedTriggers.
        /// </summary>
        public ITrigger Trigger
        {
            get { return trigger; }
            set
            {
                trigger = FindTrigger(value);
                if (!initialise)
                {
                    RaisePropertyChanged("Trigger");
                    RaiseChangeEvent();
                }
            }
        }

        public List<ITrigger> AllowedTriggers
        {
            get { return allowedTriggers; }
            private set
            {
                allowedTriggers = value;
                if (!initialise)
                {
                    RaisePropertyChanged("AllowedTriggers");
                }
            }
        }

        public MeasurePeriod Timing
        {
            get
            {
                return timing;
            }
            set
            {
                if (timing != null)
                {
                    timing.PropertyChanged -= Timing_PropertyChanged;
                }
                timing = value;
                timing.PropertyChanged += Timing_PropertyChanged;
                if (!initialise)
                {
                    RaisePropertyChanged("Timing");
                    RaiseChangeEvent();
                }
            }
        }

        public NumberCount NumberOfShapes
        {
            get { return numberOfShapes; }
            set
            {
                if (numberOfShapes != null)
                {
                    numberOfShapes.PropertyChanged -= NumberOfShapes_PropertyChanged;
                }
                numberOfShapes = value;
                numberOfShapes.PropertyChanged += NumberOfShapes_PropertyChanged;
                if (!initialise)
                {
                    RaisePropertyChanged("NumberOfShapes");
                    RaiseChangeEvent();
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Announces Points after the base call so that anything bound re-reads it in the init
        /// state, where the getter yields an empty collection.
        /// </summary>
        public override void BeginInit()
        {
            base.BeginInit();
            RaisePropertyChanged("Points");
        }

        /// <summary>
        /// After the base call, announces NumberOfShapes and Points and raises a change event, so
        /// that listeners pick up the real collection and any values that were set silently during
        /// init.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            RaisePropertyChanged("NumberOfShapes");
            RaisePropertyChanged("Points");
            RaiseChangeEvent();
        }


        /// <summary>
        /// Clears the changed flag on the shape and on the same children whose HasChanged
        /// notifications are forwarded: timing, shape count and every point.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            Timing.ResetHasChanged();
            NumberOfShapes.ResetHasChanged();
            foreach (ListPoint point in Points)
            {
                point.ResetHasChanged();
            }
        }

        public override string ToString()
        {
            return "List";
        }

        /// <summary>
        /// Stores the range for points created later and applies it, with raiseEvents, to each
        /// point. This reads the Points getter, so during init the loop sees the empty collection.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            this.currentRange = range;
            foreach (ListPoint point in Points)
            {
                point.SetCurrentRange(range, raiseEvents);
            }
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            this.voltageRange = range;
            // Between BeginInit and EndInit the Points getter returns the empty placeholder, so the
            // loop reads the field to update the existing points; the stored range is used for
            // later points.
            BeginInit();
            foreach (ListPoint point in points)
            {
                point.SetVoltageRange(range, raiseEvents);
            }
            EndInit();
        }

        public void SetPowerLimit(string value)
        {
            this.powerLimit = value;
            // The same init wrapping applies here, so the loop reads the field to give existing
            // points the new limit.
            BeginInit();
            foreach (ListPoint point in points)
            {
                point.SetPowerLimit(value);
            }
            EndInit();
        }

        /// <summary>
        /// Applies new settings to the base, each point, the timing and the shape count inside one
        /// BeginInit/EndInit pair, appending their error strings; the result is empty only if every
        /// call returns empty. The field is also kept for points created later.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string errorString = base.SetInstrument(settings);
            this.settings = settings;
            foreach (SteadySource steadyLevel in points)
            {
                errorString += steadyLevel.SetInstrument(settings);
            }

            errorString += Timing.SetInstrument(settings);

            errorString += NumberOfShapes.SetInstrument(settings);

            RaisePropertyChanged("Settings");
            EndInit();

            return errorString;
        }

        /// <summary>
        /// Uses the first point's validation for any value; with no points, every value is invalid.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            return Points.Count > 0 ? Points[0].IsValidValue(value) : false;
        }

        /// <summary>
        /// With replace, a new empty collection takes the place of the old one; otherwise the
        /// values are appended. Each point's Index is the count at the moment it is added, so with
        /// 3 existing points the values 0.5 and 1.0 get indices 3 and 4.
        /// </summary>
        public void LoadPoints(List<double> values, bool replace)
        {
            if (replace || Points == null)
            {
                Points = new ObservableCollection<ListPoint>();
            }

            foreach (double value in values)
            {
                Points.Add(new ListPoint(Type, new MultiplierNone(), value, currentRange, voltageRange, Points.Count, allowNegative, allowZero, settings, modeType));
            }

            if (!initialise)
            {
                RaisePropertyChanged("Points");
            }
        }

        /// <summary>
        /// Appends through the field, so the point lands in the stored collection even during init;
        /// its Index is the current count.
        /// </summary>
        public void AddPoint(double value)
        {
            points.Add(new ListPoint(Type, new MultiplierNone(), value, currentRange, voltageRange, points.Count, allowNegative, allowZero, settings, modeType));
            if (!initialise)
            {
                RaisePropertyChanged("Points");
            }
        }

        /// <summary>
        /// Matches by exact runtime type, not by reference, and returns null when no allowed
        /// trigger has that type.
        /// </summary>
        public ITrigger FindTrigger(ITrigger value)
        {
            Type itemType = value.GetType();
            foreach (ITrigger trigger in AllowedTriggers)
            {
                if (trigger.GetType() == itemType)
                {
                    return trigger;
                }
            }

            return null;
        }

        private void BuildTriggerList()
        {
            AllowedTriggers = new List<ITrigger>();
            AllowedTriggers.Add(new TriggerDisabled());
            AllowedTriggers.Add(new TriggerLevel());
            AllowedTriggers.Add(new TriggerRepeatShape());
        }

        /// <summary>
        /// Returns the message of the first point whose own value fails validation, or an empty
        /// string if every point passes or the list is empty.
        /// </summary>
        internal string GetPointsErrors()
        {
            foreach (ListPoint point in Points)
            {
                if (!point.IsValidValue(point.Value))
                {
                    return point.ErrorMessage;
                }
            }

            return "";
        }
        #endregion
    }
}
