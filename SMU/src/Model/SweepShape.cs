/*
 * Turns a start level, an end level and a point count into the levels of a source sweep. It builds
 * a full list of numbered output levels and a thinned list for plotting. SweepShapeBase holds the
 * shared parts and subscribes to their change events. When a part's value changes, it rebuilds
 * through the abstract UpdateStepsAndPoints, which the linear and log bases implement with equal
 * steps or a constant ratio. Dual variants run the first half of the points from start to end and
 * then mirror it back. Constructors assign TotalPoints before Start and End, because the rebuild
 * reads the point count as soon as the parts it needs exist.
 */
using Instrument;
using OxyPlot;
using System.Collections.Generic;

namespace SMU.Model
{
    public abstract class SweepShapeBase : ModelBase, ISweepShape
    {
        SteadySource start;
        SteadySource end;
        /// <summary>
        /// Internal, unlike the other parts; the Min and Max overrides below read this field
        /// directly.
        /// </summary>
        internal NumberCount totalPoints;
        /// <summary>
        /// Every level, numbered on X from 1; graphPoints holds a subset of it for plotting once
        /// the count passes 1000.
        /// </summary>
        List<DataPoint> points;
        List<DataPoint> graphPoints;
        CHNL_MODE modeType;


        public abstract string Info { get; }

        /// <summary>
        /// The mode is fixed here and exposed only through the read-only ModeType.
        /// </summary>
        public SweepShapeBase(CHNL_MODE modeType)
        {
            this.modeType = modeType;
        }

        public abstract void ResetHasChanged();

        public abstract void SetCurrentRange(CurrentRange range, bool raiseEvents);

        public abstract void SetVoltageRange(VoltageRange range, bool raiseEvents);

        public abstract void SetPowerLimit(string value);

        public abstract void SetBufferLimit(int value);

        /// <summary>
        /// Called by the part setters and by the Value relays below; both implementations return
        /// without work until the parts they need are assigned.
        /// </summary>
        internal abstract void UpdateStepsAndPoints(ShapePart part);

        public abstract string SetInstrument(GenericInstrument settings);

        /// <summary>
        /// Relays the Start source's events upward. A Value change rebuilds the points before
        /// raising events, so listeners already see the new Points. PowerLimitValue is raised too
        /// because it picks Start or End by level.
        /// </summary>
        internal void Start_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    UpdateStepsAndPoints(ShapePart.Start);
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("StartValue");
                    RaisePropertyChanged("PowerLimitValue");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                // A power limit change on the source is reported as a Value change without
                // rebuilding points.
                case "PowerLimit":
                    RaisePropertyChanged("Value");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        /// <summary>
        /// Mirror of Start_PropertyChanged for the End source, rebuilding with ShapePart.End and
        /// raising EndValue.
        /// </summary>
        internal void End_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    UpdateStepsAndPoints(ShapePart.End);
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("EndValue");
                    RaisePropertyChanged("PowerLimitValue");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "PowerLimit":
                    RaisePropertyChanged("Value");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        /// <summary>
        /// Relays the point-count events; there is no PowerLimit case, and a Value change rebuilds
        /// with ShapePart.TotalPoints before raising TotalPointsValue.
        /// </summary>
        internal void TotalPoints_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    UpdateStepsAndPoints(ShapePart.TotalPoints);
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("TotalPointsValue");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        /// <summary>
        /// Text facade over Start.Value for binding. The equality check means an unchanged string
        /// writes nothing and raises nothing. If the source raises Value on the write,
        /// Start_PropertyChanged rebuilds the points.
        /// </summary>
        public string StartValue
        {
            get => Start.Value;
            set
            {
                if (Start.Value != value)
                {
                    Start.Value = value;
                    RaisePropertyChanged("StartValue");
                }
            }
        }

        public string EndValue
        {
            get => End.Value;
            set
            {
                if (End.Value != value)
                {
                    End.Value = value;
                    RaisePropertyChanged("EndValue");
                }
            }
        }

        public string TotalPointsValue
        {
            get => TotalPoints.Value;
            set
            {
                if (TotalPoints.Value != value)
                {
                    TotalPoints.Value = value;
                    RaisePropertyChanged("TotalPointsValue");
                }
            }
        }

        public CHNL_MODE ModeType => modeType;

        /// <summary>
        /// The larger of the two signed levels, with End returned on a tie; for example, Start 5
        /// and End -10 give 5, not the larger magnitude.
        /// </summary>
        public double MaxLevel
        {
            get
            {
                if (Start.Level > End.Level)
                    return Start.Level;
                return End.Level; 
            }
        }

        /// <summary>
        /// Same choice as MaxLevel but returns the chosen source's text, so Start 1 and End 2 give
        /// End.Value.
        /// </summary>
        public string PowerLimitValue
        {
            get
            {
                if (Start.Level > End.Level)
                    return Start.Value;
                return End.Value;
            }
        }

        public int BufferLimitValue => TotalPoints.Count;

        /// <summary>
        /// The shape's bounds are the point-count bounds, so TotalPointsInRange, IsValidValue and
        /// ErrorMessage all check a number of points, not a level.
        /// </summary>
        public override double Min => totalPoints.Min;

        public override double Max => totalPoints.Max;

        public string Name => ToString();

        /// <summary>
        /// The setter moves the handler from the old source to the new one, so a replaced source no
        /// longer drives rebuilds. The value must not be null, because subscribing on null throws.
        /// The rebuild call returns early while End or another required part is still unassigned.
        /// </summary>
        public SteadySource Start
        {
            get => start;
            internal set
            {
                if (start != null) start.PropertyChanged -= Start_PropertyChanged;
                start = value; 
                start.PropertyChanged += Start_PropertyChanged;
                UpdateStepsAndPoints(ShapePart.Start);
                RaisePropertyChanged("Start");
            }
        }

        /// <summary>
        /// Same handler swap as Start, using End_PropertyChanged.
        /// </summary>
        public SteadySource End
        {
            get => end;
            internal set
            {
                if (end != null) end.PropertyChanged -= End_PropertyChanged;
                end = value;
                end.PropertyChanged += End_PropertyChanged;
                UpdateStepsAndPoints(ShapePart.End);
                RaisePropertyChanged("End");
            }
        }

        /// <summary>
        /// Same handler swap; every constructor shown assigns this first, so later rebuilds can
        /// read Count.
        /// </summary>
        public NumberCount TotalPoints
        {
            get => totalPoints;
            internal set
            {
                if (totalPoints != null)
                    totalPoints.PropertyChanged -= TotalPoints_PropertyChanged;
                totalPoints = value;
                totalPoints.PropertyChanged += TotalPoints_PropertyChanged;
                UpdateStepsAndPoints(ShapePart.TotalPoints);
                RaisePropertyChanged("TotalPoints");
            }
        }

        /// <summary>
        /// UpdatePoints replaces this list on every rebuild, so a reference taken earlier keeps the
        /// old levels.
        /// </summary>
        public List<DataPoint> Points
        {
            get => points;
            set
            {
                points = value;
                RaisePropertyChanged("Points");
            }
        }

        public List<DataPoint> GraphPoints
        {
            get => graphPoints;
            set
            {
                graphPoints = value;
                RaisePropertyChanged("GraphPoints");
            }
        }

        /// <summary>
        /// Taken from Start alone.
        /// </summary>
        public GenericInstrument Settings => Start.Settings;

        /// <summary>
        /// Built from the point-count bounds; with bounds 2 and 100 it ends "2 to 100".
        /// </summary>
        public string ErrorMessage => string.Format("Total points, please enter a value in the range: {0} to {1}", Min, Max);

        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// GraphPoints must already be allocated, as UpdatePoints does first. Up to 1000 points
        /// every point is kept; above that only i = 1, the last index (i equal to points) and
        /// multiples of 100 stay. For example, 5000 points keeps 1, 100, 200, ..., 5000, which is
        /// 51 points.
        /// </summary>
        internal void AddGraphPoint(int i, int points, double value)
        {
            if (TotalPoints.Count <= 1000 || i == points || i == 1)
                GraphPoints.Add(new DataPoint(i, value));
            else
            {
                int x;
                // Only the remainder x is used; the quotient is discarded.
                System.Math.DivRem(i, 100, out x);
                if (x == 0)
                    GraphPoints.Add(new DataPoint(i, value));
            }

        }

        public bool TotalPointsInRange(int value)
        {
            if (value >= Min && value <= Max) return true;
            return false;
        }

        /// <summary>
        /// Accepts a string that parses as an int, or a boxed int; other types and strings such as
        /// "1.5" give false. A null argument throws on GetType. For example, "20" becomes 20 and is
        /// checked against the point-count bounds.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            int x = -1;
            if (value.GetType() == typeof(string))
            {
                if (int.TryParse((string)value, out x) == false) return false;
            }
            else if (value.GetType() == typeof(int))
                x = (int)value;
            else
                return false;

            return TotalPointsInRange(x);
        }
    }

    /// <summary>
    /// Adds a StepSize source, whose level UpdatePoints derives from start, end and count, and a
    /// dual flag that mirrors the sweep back.
    /// </summary>
    public abstract class LinearSweepShapeBase : SweepShapeBase
    {
        SteadySource stepSize;
        internal bool dual;

        public LinearSweepShapeBase(bool dual, CHNL_MODE modeType) : base(modeType)
        {
            this.dual = dual;
        }

        /// <summary>
        /// Unlike the Start and End relays, a StepSize value change does not rebuild, since
        /// UpdatePoints itself writes StepSize.Level.
        /// </summary>
        internal void StepSize_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        public SteadySource StepSize
        {
            get => stepSize;
            // This setter does not call UpdateStepsAndPoints, so constructors call UpdatePoints
            // once StepSize is assigned.
            protected set
            {
                if (stepSize != null) stepSize.PropertyChanged -= StepSize_PropertyChanged;
                stepSize = value;
                stepSize.PropertyChanged += StepSize_PropertyChanged;
                RaisePropertyChanged("StepSize");
            }
        }

        public string StepSizeValue
        {
            get => StepSize.Value;
            set
            {
                if (StepSize.Value != value)
                {
                    StepSize.Value = value;
                    RaisePropertyChanged("StepSizeValue");
                }
            }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
            Start.ResetHasChanged();
            End.ResetHasChanged();
            StepSize.ResetHasChanged();
        }

        /// <summary>
        /// Pushes the range to all three level sources, passing raiseEvents through; with false,
        /// this object raises nothing either.
        /// </summary>
        public override void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            Start.SetCurrentRange(range, raiseEvents);
            End.SetCurrentRange(range, raiseEvents);
            StepSize.SetCurrentRange(range, raiseEvents);
            if (raiseEvents)
            {
                RaisePropertyChanged("Start");
                RaisePropertyChanged("End");
                RaisePropertyChanged("StepSize");
            }
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            Start.SetVoltageRange(range, raiseEvents);
            End.SetVoltageRange(range, raiseEvents);
            StepSize.SetVoltageRange(range, raiseEvents);
            if (raiseEvents)
            {
                RaisePropertyChanged("Start");
                RaisePropertyChanged("End");
                RaisePropertyChanged("StepSize");
            }
        }

        public override void SetPowerLimit(string value)
        {
            Start.SetPowerLimit(value);
            End.SetPowerLimit(value);
            StepSize.SetPowerLimit(value);
        }

        public override void SetBufferLimit(int value)
        {
            TotalPoints.SetBufferLimit(value);
        }

        /// <summary>
        /// The parts are updated between BeginInit and EndInit; the result is their returned texts
        /// joined in the order Start, End, StepSize, TotalPoints.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string result = Start.SetInstrument(settings) +
            End.SetInstrument(settings) +
            StepSize.SetInstrument(settings) +
            TotalPoints.SetInstrument(settings);
            RaisePropertyChanged("Settings");
            EndInit();
            return result;
        }

        internal override void UpdateStepsAndPoints(ShapePart part)
        {
            // Start, End and StepSize must all be assigned; the part argument does not alter the
            // work, as every change rebuilds all points.
            if (End == null || Start == null || StepSize == null) return;
            UpdatePoints();
        }

        public void UpdatePoints()
        {
            // If any part holds an invalid value, the method returns and the previous Points and
            // GraphPoints stay.
            if (TotalPoints.IsValidValue(TotalPoints.Value) == false ||
                    Start.IsValidValue(Start.Value) == false ||
                    End.IsValidValue(End.Value) == false)
                return;

            // A zero count returns here, before the divisions below.
            if (TotalPoints.Count == 0) return;
            double value = End.Level - Start.Level;

            // The single sweep has Count - 1 intervals, and the dual sweep has Count/2 - 1 per
            // half. For example, 0 to 6 with 8 dual points gives 6 / 3 = 2, and 4 single points
            // give 2 as well.
            if (dual)
                StepSize.Level = value / (TotalPoints.Count / 2 - 1);
            else
                StepSize.Level = value / (TotalPoints.Count - 1);
            Points = new List<DataPoint>(TotalPoints.Count);
            GraphPoints = new List<DataPoint>(TotalPoints.Count);
            // die works out to End.Level - Start.Level in every sign case. For Start -2 and End 3
            // the product is negative and Start < End, so die = 3 + 2 = 5. For Start -5 and End -1
            // it is 5 - 1 = 4.
            double die = 0;
            if (Start.Level * End.Level > 0)
            {
                if (Start.Level < 0)
                    die = System.Math.Abs(Start.Level) - System.Math.Abs(End.Level);
                else
                    die = System.Math.Abs(End.Level) - System.Math.Abs(Start.Level);
            }
            else
            {
                if (Start.Level > End.Level)
                    die = (-1) * (System.Math.Abs(Start.Level) + System.Math.Abs(End.Level));
                if (Start.Level < End.Level)
                    die = System.Math.Abs(End.Level) + System.Math.Abs(Start.Level);
            }

            // The first half holds Count/2 levels from Start to End in equal steps. The second
            // loop walks temppointer back from the last first-half index, copying levels in
            // reverse, so End appears twice in the middle. For example, 0 to 6 with 8 points gives
            // 0,2,4,6,6,4,2,0 at X 1 to 8.
            if (dual)
            {
                int points = TotalPoints.Count / 2;
                die = die / (points - 1);
                int i = 0;
                for (; i < points; i++)
                {
                    double output = Start.Level + i * die;
                    Points.Add(new DataPoint(i + 1, output));
                    // AddGraphPoint gets the full count, so thinning and the last-point rule apply
                    // to the whole sweep, not to each half.
                    AddGraphPoint(i + 1, TotalPoints.Count, output);
                }

                int temppointer = i - 1;
                i = 0;
                while (i < points)
                {
                    double output = Points[temppointer].Y;
                    Points.Add(new DataPoint(i + points + 1, output));
                    AddGraphPoint(i + points + 1, TotalPoints.Count, output);
                    i++;
                    temppointer--;
                }
            }
            else
            {
                int i = 0;
                // Count levels span Count - 1 equal intervals, so the last output, Start + (Count
                // - 1) * die, equals End.
                die = die / (TotalPoints.Count - 1);
                for (; i < TotalPoints.Count; i++)
                {
                    double output = (Start.Level + i * die);
                    Points.Add(new DataPoint(i + 1, output));

                    AddGraphPoint(i + 1, TotalPoints.Count, output);
                }
            }
            // Raised only after both lists are filled.
            RaisePropertyChanged("Start");
            RaisePropertyChanged("End");
            RaisePropertyChanged("StepSize");
            RaisePropertyChanged("TotalPoints");
            RaisePropertyChanged("Points");
        }
    }

    /// <summary>
    /// Spaces levels by a constant ratio. It has no StepSize source, so resets, ranges, power limit
    /// and instrument setting involve only Start, End and TotalPoints.
    /// </summary>
    public abstract class LogSweepShapeBase : SweepShapeBase
    {
        internal bool dual;

        public LogSweepShapeBase(bool dual, CHNL_MODE modeType) : base(modeType) 
        {
            this.dual = dual;
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
            Start.ResetHasChanged();
            End.ResetHasChanged();
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            Start.SetCurrentRange(range, raiseEvents);
            End.SetCurrentRange(range, raiseEvents);
            if (raiseEvents)
            {
                RaisePropertyChanged("Start");
                RaisePropertyChanged("End");
            }
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            Start.SetVoltageRange(range, raiseEvents);
            End.SetVoltageRange(range, raiseEvents);
            if (raiseEvents)
            {
                RaisePropertyChanged("Start");
                RaisePropertyChanged("End");
            }
        }

        public override void SetPowerLimit(string value)
        {
            Start.SetPowerLimit(value);
            End.SetPowerLimit(value);
        }

        public override void SetBufferLimit(int value)
        {
            TotalPoints.SetBufferLimit(value);
        }

        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string result = Start.SetInstrument(settings) +
            End.SetInstrument(settings) +
            TotalPoints.SetInstrument(settings);
            RaisePropertyChanged("Settings");
            EndInit();
            return result;
        }

        internal override void UpdateStepsAndPoints(ShapePart part)
        {
            // Only Start and End are required, and every switch case is empty, so any part leads
            // to the same full rebuild.
            if (End == null || Start == null) return;
            switch (part)
            {
                case ShapePart.Start:
                    break;
                case ShapePart.End:
                    break;
                case ShapePart.StepSize:
                    break;
                case ShapePart.TotalPoints:
                    break;
            }
            UpdatePoints();
        }

        public void UpdatePoints()
        {
            if (TotalPoints.IsValidValue(TotalPoints.Value) == false ||
                    Start.IsValidValue(Start.Value) == false ||
                    End.IsValidValue(End.Value) == false)
                return;
            Points = new List<DataPoint>(TotalPoints.Count);
            GraphPoints = new List<DataPoint>(TotalPoints.Count);

            if (dual)
            {
                int points = TotalPoints.Count / 2;
                // The dual log ratio uses points - 1 intervals, and the first output is Start
                // times the ratio to the power zero, so the first half begins at Start and ends
                // at End. Example: start 1, end 8, 8 points gives 4 per half with ratio 2, so
                // 1, 2, 4, 8, then 8, 4, 2, 1.
                double count = System.Math.Pow(End.Level / Start.Level, 1.0 / (points - 1));
                int i = 0;
                for (; i < points; i++)
                {
                    double output = System.Math.Pow(count, i) * Start.Level;
                    Points.Add(new DataPoint(i + 1, output));
                    AddGraphPoint(i + 1, TotalPoints.Count, output);
                }
                int tempcount = i - 1;
                i = 0;
                while (i < points)
                {
                    double output = Points[tempcount].Y;
                    Points.Add(new DataPoint(i + points + 1, Points[tempcount].Y));
                    AddGraphPoint(i + points + 1, TotalPoints.Count, output);
                    i++;
                    tempcount--;
                }
            }
            else
            {
                // The ratio between neighbours is (End/Start)^(1/(Count - 1)), and output i is
                // Start times ratio^i. For example, 1 to 1000 with 4 points gives ratio 10, so 1,
                // 10, 100, 1000.
                double count = System.Math.Pow(End.Level / Start.Level, 1.0 / (TotalPoints.Count - 1));
                for (int i = 0; i < TotalPoints.Count; i++)
                {
                    double output = System.Math.Pow(count, i) * Start.Level;
                    Points.Add(new DataPoint(i + 1, output));
                    AddGraphPoint(i + 1, TotalPoints.Count, output);
                }
            }

            RaisePropertyChanged("Start");
            RaisePropertyChanged("End");
            RaisePropertyChanged("TotalPoints");
            RaisePropertyChanged("Points");
        }
    }

    /// <summary>
    /// Single linear sweep with a minimum of 2 set on the point count.
    /// </summary>
    public class LinearSweepShape : LinearSweepShapeBase, IIsValueValid
    {
        public LinearSweepShape(MeasurementType type, IMultiplier multiplier, double start, double end, int points,
            CurrentRange currentRange, VoltageRange voltageRange,
            CHNL_MODE modeType, bool allowNegative, bool allowZero,
            string powerLimit, GenericInstrument settings) : base(false, modeType)
        {
            // Assigned first because the Start and End setters trigger rebuilds that read it.
            TotalPoints = new NumberCount(false, settings, points, 0);
            TotalPoints.SetMin(2);
            Start = new SteadySource(type, multiplier, start, currentRange, voltageRange,
                settings, "Start", modeType, false, allowNegative, allowZero, powerLimit, SourceType.Source, true);
            End = new SteadySource(type, multiplier, end, currentRange, voltageRange,
                settings, "End", modeType, false, allowNegative, allowZero, powerLimit, SourceType.Source, true);
            // StepSize starts at 0 and lacks the final true argument that Start and End get;
            // UpdatePoints overwrites its level.
            StepSize = new SteadySource(type, multiplier, 0, currentRange, voltageRange,
                settings, "Step Size", modeType, false, allowNegative, allowZero, powerLimit, SourceType.StepSize);
            // The earlier Start and End setters returned early while StepSize was null, and
            // StepSize's setter does not rebuild, so this call builds the first points.
            UpdatePoints();
        }

        public override string Info => "Levels linearly swept from start to end";

        public override string ToString()
        {
            return "Linear";
        }
    }

    /// <summary>
    /// There is no explicit UpdatePoints call here, because the End setter rebuilds once Start
    /// exists. Start and End get false in the positions where the linear shapes pass allowNegative
    /// and allowZero.
    /// </summary>
    public class LogSweepShape : LogSweepShapeBase, IIsValueValid
    {
        public LogSweepShape(MeasurementType type, IMultiplier multiplier, double start, double end,
            int points, CurrentRange currentRange, VoltageRange voltageRange,
            CHNL_MODE modeType,  string powerLimit, GenericInstrument settings) : base(false, modeType)
        {
            TotalPoints = new NumberCount(false, settings, points, 0);
            TotalPoints.SetMin(2);
            Start = new SteadySource(type, multiplier, start, currentRange, voltageRange,
                settings, "Start", modeType, false, false, false, powerLimit, SourceType.Source, true);
            End = new SteadySource(type, multiplier, end, currentRange, voltageRange,
                settings, "End", modeType, false, false, false, powerLimit, SourceType.Source, true);
        }

        public override string Info => "Levels logarithmically swept from start to end";

        public override string ToString()
        {
            return "Log";
        }
    }
    /// <summary>
    /// SetMin(4) and EvenNumbersOnly keep Count/2 exact for the two halves; for example, 10 points
    /// give 5 going up and 5 coming back.
    /// </summary>
    public class DualLinearSweepShape : LinearSweepShapeBase, IIsValueValid
    {
        public DualLinearSweepShape(MeasurementType type, IMultiplier multiplier, double start, double end, int points,
            CurrentRange currentRange, VoltageRange voltageRange,
            CHNL_MODE modeType, bool allowNegative, bool allowZero,
            string powerLimit, GenericInstrument settings) : base(true, modeType)
        {
            TotalPoints = new NumberCount(false, settings, points, 0);
            TotalPoints.SetMin(4);
            TotalPoints.EvenNumbersOnly = true;
            Start = new SteadySource(type, multiplier, start, currentRange, voltageRange,
                settings, "Start", modeType, false, allowNegative, allowZero, powerLimit, SourceType.Source, true);
            End = new SteadySource(type, multiplier, end, currentRange, voltageRange,
                settings, "End", modeType, false, allowNegative, allowZero, powerLimit, SourceType.Source, true);
            StepSize = new SteadySource(type, multiplier, 0, currentRange, voltageRange,
                settings, "Step Size", modeType, false, allowNegative, allowZero, powerLimit, SourceType.StepSize);
            UpdatePoints();
        }

        public override string Info => "Levels linearly swept from start to end and back again";

        public override string ToString()
        {
            return "Dual Lin";
        }
    }

    /// <summary>
    /// Same count rules as DualLinearSweepShape on the log base; the End setter builds the first
    /// points.
    /// </summary>
    public class DualLogSweepShape : LogSweepShapeBase, IIsValueValid
    {
        public DualLogSweepShape(MeasurementType type, IMultiplier multiplier, double start, double end,
            int points, CurrentRange currentRange, VoltageRange voltageRange, 
            CHNL_MODE modeType, string powerLimit, GenericInstrument settings) : base(true, modeType)
        {
            TotalPoints = new NumberCount(false, settings, points, 0);
            TotalPoints.SetMin(4);
            TotalPoints.EvenNumbersOnly = true;
            Start = new SteadySource(type, multiplier, start, currentRange, voltageRange,
                settings, "Start", modeType, false, false, false, powerLimit, SourceType.Source, true);
            End = new SteadySource(type, multiplier, end, currentRange, voltageRange,
                settings, "End", modeType, false, false, false, powerLimit, SourceType.Source, true);
        }

        public override string Info => "Levels logarithmically swept from start to end and back again";

        public override string ToString()
        {
            return "Dual Log";
        }
    }
}
