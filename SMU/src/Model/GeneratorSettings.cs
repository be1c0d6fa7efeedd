/*
 * Models the steps of an arbitrary waveform as serializable objects: step, ramp, sine, triangle
 * (SawStep) and square, all sharing the StepBase contract. Each step computes its output level at
 * a given time with GetPoint, and builds a list of OxyPlot points for a preview with
 * GetGraphPoints. The preview repeats the step RepeatCount + 1 times, each pass starting where the
 * previous one ended. Duplicate makes an independent copy of a step's settings. SetNumber and Name
 * feed DisplayName, and raise change notifications so a bound list can refresh its label.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SMU.Model
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a StepBase-typed value as any of the five
    /// concrete step types.
    /// </summary>
    [XmlInclude(typeof(StepStep))]
    [XmlInclude(typeof(RampStep))]
    [XmlInclude(typeof(SineStep))]
    [XmlInclude(typeof(SawStep))]
    [XmlInclude(typeof(SquareStep))]
    [Serializable]
    public abstract class StepBase : MvvmHelper.ObservableObject
    {
        /// <summary>
        /// Returns a new object of the same concrete type with the settings copied; the display
        /// number is not copied, so the copy shows 0 until SetNumber is called.
        /// </summary>
        public abstract StepBase Duplicate();
        /// <summary>
        /// Time is divided by timeDivider before it is compared with the step's own time values;
        /// GetGraphPoints passes 1 because its sample times are already in those units.
        /// </summary>
        public abstract double GetPoint(double time, double timeDivider = 1000);
        /// <summary>
        /// startTime is the x offset of the first point, so consecutive steps can be placed end to
        /// end on one plot.
        /// </summary>
        public abstract List<DataPoint> GetGraphPoints(double startTime);
        protected StepBase() { }

        double startAmplitude = 0d;
        /// <summary>
        /// Virtual so the periodic steps can derive their start level from their wave settings
        /// instead of this field.
        /// </summary>
        public virtual double StartAmplitude
        {
            get => startAmplitude;
            set => startAmplitude = value;
        }
        double endAmplitude = 0d;
        public virtual double EndAmplitude
        {
            get => endAmplitude;
            set => endAmplitude = value;
        }
        /// <summary>
        /// Counts extra passes beyond the first: 0 plays the step once and 2 plays it three times.
        /// </summary>
        int repeatCount;
        public int RepeatCount
        {
            get => repeatCount;
            set => repeatCount = value;
        }

        /// <summary>
        /// Each concrete constructor sets this to its own kind.
        /// </summary>
        ArbStepType stepType;
        public ArbStepType StepType
        {
            get => stepType;
            set => stepType = value;
        }

        bool insertStep;
        /// <summary>
        /// Excluded from XML, so it is false after loading, although Duplicate copies it.
        /// </summary>
        [XmlIgnore]
        public bool InsertStep
        {
            get => insertStep;
            set => insertStep = value;
        }

        double duration;
        /// <summary>
        /// Position shown in DisplayName; it has no public property, so it is only changed through
        /// SetNumber and is not serialized.
        /// </summary>
        int number = 0;

        string name;
        public string Name
        {
            get => name;
            // DisplayName embeds the name, so its notification is raised as well.
            set
            {
                name = value;
                RaisePropertyChanged(nameof(DisplayName));
                RaisePropertyChanged(nameof(Name));
            }
        }
        [XmlIgnore]
        public string DisplayName => $"{number}: {name}: {GetDuration()}s";

        public override string ToString()
        {
            return DisplayName;
        }
        
        /// <summary>
        /// Every step type in this file overrides this with a value computed from its own timing
        /// settings.
        /// </summary>
        public virtual double GetDuration()
        {
            return duration;
        }

        /// <summary>
        /// One pass times (RepeatCount + 1): a 3 s step with RepeatCount 1 lasts 6 s.
        /// </summary>
        public double GetTotalDuration()
        {
            return (GetDuration() * (RepeatCount + 1));
        }

        /// <summary>
        /// number is a plain field, so DisplayName has to be announced here for the label to
        /// update.
        /// </summary>
        public void SetNumber(int number)
        {
            this.number = number;
            RaisePropertyChanged(nameof(DisplayName));
        }
    }

    /// <summary>
    /// Holds StartAmplitude for Delay, then switches to EndAmplitude and holds it for EndTime.
    /// </summary>
    public class StepStep : StepBase
    {
        public StepStep()
        {
            StepType = ArbStepType.Step;
        }

        double delay;
        public double Delay
        {
            get => delay;
            set => delay = value;
        }
        
        double endTime;
        public double EndTime
        {
            get => endTime;
            set => endTime = value;
        }


        public override double GetDuration()
        {
            return (delay + endTime);
        }

        /// <summary>
        /// Assigns Name through its setter, so the copy raises its own change notifications during
        /// the copy.
        /// </summary>
        public override StepBase Duplicate()
        {
            StepStep step = new StepStep();

            step.Delay = delay;
            step.EndTime = endTime;
            step.StartAmplitude = StartAmplitude;
            step.EndAmplitude = EndAmplitude;

            step.Name = Name;
            step.InsertStep = InsertStep;
            step.RepeatCount = RepeatCount;

            return step;
        }

        public override double GetPoint(double time, double timeDivider = 1000)
        {
            // Example with the default divider: time 1500 becomes 1.5; with Delay 2 that is still
            // StartAmplitude, and from time 2000 on the result is EndAmplitude.
            if ((time / timeDivider) < Delay) return StartAmplitude;
            return EndAmplitude;
        }

        /// <summary>
        /// Emits four points per pass, with two of them at the same x (startTime + Delay), so the
        /// plot draws a vertical edge. Example with Delay 1, EndTime 2, RepeatCount 1: (0,S) (1,S)
        /// (1,E) (3,E), then (3,S) (4,S) (4,E) (6,E).
        /// </summary>
        public override List<DataPoint> GetGraphPoints(double startTime)
        {
            List<DataPoint> result = new List<DataPoint>();

            for (int i = 0; i <= RepeatCount; i++)
            {
                result.Add(new DataPoint(startTime, StartAmplitude));
                result.Add(new DataPoint(startTime + Delay, StartAmplitude));
                result.Add(new DataPoint(startTime + Delay, EndAmplitude));
                result.Add(new DataPoint(startTime + GetDuration(), EndAmplitude));
                startTime += GetDuration();
            }

            return result;
        }
    }

    /// <summary>
    /// Holds StartAmplitude for Delay, moves linearly to EndAmplitude over RiseTime, then holds
    /// EndAmplitude for EndTime.
    /// </summary>
    public class RampStep : StepBase
    {
        public RampStep()
        {
            StepType = ArbStepType.Ramp;
        }

        double delay;
        public double Delay
        {
            get => delay;
            set => delay = value;
        }

        double endTime;
        public double EndTime
        {
            get => endTime;
            set => endTime = value;
        }


        double riseTime;
        public double RiseTime
        {
            get => riseTime;
            set => riseTime = value;
        }


        public override double GetDuration()
        {
            return (delay + riseTime + endTime);
        }

        public override StepBase Duplicate()
        {
            RampStep step = new RampStep();

            step.Delay = delay;
            step.EndTime = endTime;
            step.RiseTime = riseTime;
            step.StartAmplitude = StartAmplitude;
            step.EndAmplitude = EndAmplitude;

            step.Name = Name;
            step.InsertStep = InsertStep;
            step.RepeatCount = RepeatCount;

            return step;
        }

        public override double GetPoint(double time, double timeDivider = 1000)
        {
            if ((time / timeDivider) < Delay) return StartAmplitude;
            // With RiseTime 0 this range is empty, so the division below is never reached and the
            // output jumps straight to EndAmplitude.
            if ((time / timeDivider >= Delay) && ((time / timeDivider) < (Delay + RiseTime)))
            {
                double diff = (EndAmplitude - StartAmplitude);
                // Fraction of the rise already elapsed. Example: Delay 1, RiseTime 2, start 0, end
                // 10 at scaled time 2 gives (2 - 1) / 2 = 0.5 and an output of 5.
                double timeGradient = ((time / timeDivider) - Delay) / RiseTime;
                return (StartAmplitude + (diff * timeGradient));
            }

            return EndAmplitude;
        }

        /// <summary>
        /// The sloped edge needs only its two end points, because OxyPlot joins neighbouring points
        /// with a straight line.
        /// </summary>
        public override List<DataPoint>GetGraphPoints(double startTime)
        {
            List<DataPoint> result = new List<DataPoint>();

            for (int i = 0; i <= RepeatCount; i++)
            {
                result.Add(new DataPoint(startTime, StartAmplitude));
                result.Add(new DataPoint(startTime + Delay, StartAmplitude));
                result.Add(new DataPoint(startTime + Delay + RiseTime, EndAmplitude));
                result.Add(new DataPoint(startTime + GetDuration(), EndAmplitude));
                startTime += GetDuration();
            }

            return result;
        }
    }

    /// <summary>
    /// Sine wave of Amplitude around Offset at Frequency, starting at StartPhase in degrees and
    /// lasting Time.
    /// </summary>
    public class SineStep : StepBase
    {
        public SineStep()
        {
            StepType = ArbStepType.Sine;
        }

        double startPhase;
        public double StartPhase
        {
            get => startPhase;
            set => startPhase = value;
        }

        public override double StartAmplitude
        {
            // Degrees are converted to radians; adding Tau, one full turn, leaves the sine
            // unchanged, so this equals GetPoint at time 0.
            get => (offset + (amplitude * Math.Sin((startPhase * Math.PI / 180d) + Math.Tau)));
        }

        double time;
        public double Time
        {
            get => time;
            set => time = value;
        }

        double numCycles;
        public double NumCycles
        {
            get => numCycles;
            set => numCycles = value;
        }

        double frequency = 1;
        public double Frequency
        {
            get => frequency;
            set => frequency = value;
        }

        double amplitude;
        public double Amplitude
        {
            get => amplitude;
            set => amplitude = value;
        }

        double offset;
        public double Offset
        {
            get => offset;
            set => offset = value;
        }


        /// <summary>
        /// Only Time sets the length; NumCycles and Frequency do not enter it.
        /// </summary>
        public override double GetDuration()
        {
            return time;
        }

        public override StepBase Duplicate()
        {
            SineStep step = new SineStep();

            step.StartPhase = StartPhase;
            step.Time = Time;
            step.NumCycles = NumCycles;
            step.Frequency = Frequency;
            step.Amplitude = Amplitude;
            step.Offset = Offset;
            step.StartAmplitude = StartAmplitude;
            step.EndAmplitude = EndAmplitude;

            step.Name = Name;
            step.InsertStep = InsertStep;
            step.RepeatCount = RepeatCount;

            return step;
        }

        public override double GetPoint(double time, double timeDivider = 1000)
        {
            // Example: StartPhase 90, Amplitude 2, Offset 1, time 0 gives 1 + 2 × sin(π/2) = 3.
            return (Offset + Amplitude * Math.Sin((StartPhase * Math.PI / 180d) + (Math.Tau * (time / timeDivider) * Frequency)));
        }

        public override List<DataPoint> GetGraphPoints(double startTime)
        {
            List<DataPoint> result = new List<DataPoint>();

            for (int i = 0; i <= RepeatCount; i++)
            {
                // Samples every 0.25 time units including both ends, so a duration of 1 yields 5
                // samples and a duration of 0 yields one. Because 0.25 is exact in binary, the end
                // point is hit exactly when the duration is a multiple of 0.25.
                for (double time = 0; time <= GetDuration(); time += 0.25)
                {
                    result.Add(new DataPoint(startTime + time, GetPoint(time, 1)));
                }
                startTime += GetDuration();
            }

            return result;
        }
    }

    /// <summary>
    /// Triangle wave between Offset - Amplitude and Offset + Amplitude, with the same timing fields
    /// as SineStep.
    /// </summary>
    public class SawStep : StepBase
    {
        public SawStep()
        {
            StepType = ArbStepType.Saw;
        }

        double startPhase;
        public double StartPhase
        {
            get => startPhase;
            set => startPhase = value;
        }

        public override double StartAmplitude
        {
            get => (offset + (amplitude * Math.Sin((startPhase * Math.PI / 360d) + Math.Tau)));
        }


        double time;
        public double Time
        {
            get => time;
            set => time = value;
        }

        double numCycles;
        public double NumCycles
        {
            get => numCycles;
            set => numCycles = value;
        }

        double frequency = 1;
        public double Frequency
        {
            get => frequency;
            set => frequency = value;
        }

        double amplitude;
        public double Amplitude
        {
            get => amplitude;
            set => amplitude = value;
        }

        double offset;
        public double Offset
        {
            get => offset;
            set => offset = value;
        }


        public override double GetDuration()
        {
            return time;
        }

        public override StepBase Duplicate()
        {
            SawStep step = new SawStep();

            step.StartPhase = StartPhase;
            step.Time = Time;
            step.NumCycles = NumCycles;
            step.Frequency = Frequency;
            step.Amplitude = Amplitude;
            step.Offset = Offset;
            step.StartAmplitude = StartAmplitude;
            step.EndAmplitude = EndAmplitude;

            step.Name = Name;
            step.InsertStep = InsertStep;
            step.RepeatCount = RepeatCount;

            return step;
        }

        public override double GetPoint(double time, double timeDivider = 1000)
        {
            // The absolute term runs from 0 to 0.5/Frequency, so scaling by 4 × Amplitude ×
            // Frequency and subtracting Amplitude gives -Amplitude to +Amplitude. Example with
            // Frequency 1 and StartPhase 0: at time 0, 0.75 mod 1 is 0.75, |0.75 - 0.5| = 0.25,
            // and the output is Offset. At time 0.25 the sum wraps to 0, |0 - 0.5| = 0.5, and the
            // output reaches Offset + Amplitude.
            return Offset + Amplitude * 4d * Frequency * (Math.Abs((((StartPhase + 270d) / (360d * Frequency) + (time/timeDivider)) % (1d / Frequency)) - ((0.5/Frequency))))-(1*Amplitude);
        }



        /// <summary>
        /// Samples the wave the same way as SineStep, at 0.25 steps including the end.
        /// </summary>
        public override List<DataPoint> GetGraphPoints(double startTime)
        {
            List<DataPoint> result = new List<DataPoint>();

            for (int i = 0; i <= RepeatCount; i++)
            {
                for (double time = 0; time <= GetDuration(); time += 0.25)
                {
                    result.Add(new DataPoint(startTime + time, GetPoint(time, 1)));
                }
                startTime += GetDuration();
            }

            return result;
        }
    }

    /// <summary>
    /// Alternates between Amplitude1 for Amplitude1Time and Amplitude2 for Amplitude2Time, with
    /// StartPhase shifting where the cycle begins.
    /// </summary>
    public class SquareStep : StepBase
    {
        public SquareStep()
        {
            StepType = ArbStepType.Square;
        }

        double startPhase;
        public double StartPhase
        {
            get => startPhase;
            set => startPhase = value;
        }

        double amplitude1;
        public double Amplitude1
        {
            get => amplitude1;
            set => amplitude1 = value;
        }

        double amplitude2;
        public double Amplitude2
        {
            get => amplitude2;
            set => amplitude2 = value;
        }

        double amplitude1Time;
        public double Amplitude1Time
        {
            get => amplitude1Time;
            set => amplitude1Time = value;
        }

        double amplitude2Time;
        public double Amplitude2Time
        {
            get => amplitude2Time;
            set => amplitude2Time = value;
        }

        public override double StartAmplitude
        {
            // Derived from the wave at time 0, so it follows StartPhase and the two levels.
            get => GetPoint(0, 1);
        }


        double time;
        public double Time
        {
            get => time;
            set => time = value;
        }

        double numCycles;
        public double NumCycles
        {
            get => numCycles;
            set => numCycles = value;
        }

        public override double GetDuration()
        {
            return time;
        }

        public override StepBase Duplicate()
        {
            SquareStep step = new SquareStep();

            step.StartPhase = StartPhase;
            step.Time = Time;
            step.Amplitude1 = Amplitude1;
            step.Amplitude2 = Amplitude2;
            step.Amplitude1Time = Amplitude1Time;
            step.Amplitude2Time = Amplitude2Time; 
            step.StartAmplitude = StartAmplitude;
            step.EndAmplitude = EndAmplitude;

            step.Name = Name;
            step.InsertStep = InsertStep;
            step.RepeatCount = RepeatCount;

            return step;
        }

        public override double GetPoint(double time, double timeDivider = 1000)
        {
            double initPhase = StartPhase % 360;
            double period = amplitude1Time + amplitude2Time;
            // Converts the phase into a time offset within one period; 90 degrees of a 4 s period
            // is 1 s.
            double initTime = (initPhase / 360d) * period;

            // Example: Amplitude1Time 1, Amplitude2Time 3, StartPhase 90. At time 0, 1 mod 4 = 1,
            // which is not below 1, so the result is amplitude2; at time 3, 4 mod 4 = 0, so the
            // result is amplitude1. With a zero period the double remainder is NaN, the comparison
            // is false, and amplitude2 is returned.
            if ((((time / timeDivider) + initTime) % period) < amplitude1Time) return amplitude1;
            return amplitude2;
        }

        public override List<DataPoint> GetGraphPoints(double startTime)
        {
            List<DataPoint> result = new List<DataPoint>();

            for (int i = 0; i <= RepeatCount; i++)
            {
                for (double time = 0; time <= GetDuration(); time += 0.25)
                {
                    result.Add(new DataPoint(startTime + time, GetPoint(time, 1)));
                }
                startTime += GetDuration();
            }

            return result;
        }
    }
}
