/*
 * Checks the arbitrary-waveform generator's sampled points and preview, and the view models over
 * condition, action, trigger and source-shape models. The generator facts trace exact sample lists
 * as SampleTime and the step list change. The other facts edit text or references through a view
 * model, then check the effect on the underlying model or the notifications it raises.
 */
using OxyPlot;
using OxyPlot.Series;
using SMU.Model;
using SMU.Model.Sequence;
using SMU.ViewModel.Arb;
using SMU.ViewModel.Sequence;
using Xunit;

namespace SMU.Tests
{
    /// <summary>
    /// The arbitrary-waveform generator's points, and the condition, action and source-shape view
    /// models over their models.
    /// </summary>
    public class SequenceViewModelTests
    {
        /// <summary>
        /// Compares sampled lists element by element to nine decimals, so floating error in the
        /// step timing does not fail exact equality.
        /// </summary>
        private static void AssertPoints(double[] expected, List<double> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 9);
            }
        }

        [Fact]
        public void RampIsSampledEverySampleTimeFromTheStepStart()
        {
            ArbGeneratorViewModel vm = new ArbGeneratorViewModel(true);
            vm.SampleTime = 100;
            // Zero is refused, and the previous 100 is kept.
            vm.SampleTime = 0;
            Assert.Equal(100, vm.SampleTime);

            vm.Steps.Add(new RampStep { Delay = 0.2, RiseTime = 0.4, EndTime = 0.2, StartAmplitude = 0, EndAmplitude = 8 });

            // One sample each 0.1 s: the 0.2 delay gives samples at 0, 0.1 and 0.2 at 0; the 0.4
            // rise adds 2 per sample up to 8 at 0.6; the end time holds 8 at 0.7.
            AssertPoints(new double[] { 0, 0, 0, 2, 4, 6, 8, 8 }, vm.Points);
            vm.SampleTime = 200;
            // At 0.2 s spacing the samples at 0, 0.2, 0.4 and 0.6 give 0, 0, 4 and 8.
            AssertPoints(new double[] { 0, 0, 4, 8 }, vm.Points);
        }

        [Fact]
        public void SineRepeatsFollowTheStepBeforeIt()
        {
            ArbGeneratorViewModel vm = new ArbGeneratorViewModel(true) { SampleTime = 250 };
            vm.Steps.Add(new StepStep { Delay = 0.25, EndTime = 0.25, StartAmplitude = 5, EndAmplitude = 7 });
            vm.Steps.Add(new SineStep { Time = 1, Frequency = 1, Amplitude = 2, Offset = 1, RepeatCount = 1 });

            // At 250 ms the step gives 5 then 7. The 1 Hz sine is then sampled every quarter
            // period as 1 + 2·sin (1, 3, 1, −1), and RepeatCount 1 adds a second period.
            AssertPoints(new double[] { 5, 7, 1, 3, 1, -1, 1, 3, 1, -1 }, vm.Points);
            Assert.Equal("2: : 1s", vm.Steps[1].DisplayName);

            // The preview draws the sine from the end of the step (0.5 s) over both runs.
            List<DataPoint> outline = (List<DataPoint>)((LineSeries)vm.PlotModel.Series[0]).ItemsSource;
            Assert.Equal(0.5, outline.First(p => p.Y == 1).X, 9);
            Assert.Equal(2.5, outline.Last().X, 9);

            vm.Steps.RemoveAt(0);
            // Without the leading step the sine starts the sequence at once, still over two
            // periods.
            AssertPoints(new double[] { 1, 3, 1, -1, 1, 3, 1, -1 }, vm.Points);
        }

        [Fact]
        public void LevelConditionReadsItsValueWithUnits()
        {
            var condition = new ConditionLevelLtEq(0, new VoltageRange20V(), new CurrentRange3A(), new Volt(), new Instrument.GenericInstrument());
            var vm = new ConditionLevelLtEqViewModel(condition);

            vm.LevelValue = "5V";
            Assert.Equal(5, condition.Number, 9);
            // An empty string from the indexer means LevelValue has no validation error.
            Assert.Equal("", vm["LevelValue"]);

            vm.LevelValue = "250mV";
            Assert.Equal(0.25, condition.Number, 9);
            // A bare number without the volt unit throws.
            Assert.Throws<Exception>(() => vm.LevelValue = "5");

            // A timeout is checked in seconds once its unit is applied.
            var timeout = new ConditionTimeout(1, new Instrument.GenericInstrument());
            Assert.True(timeout.IsValidValue("500 ms"));
            Assert.False(timeout.IsValidValue("500 s"));
        }

        [Fact]
        public void JumpFollowsItsStepWhenTheStepsAreRenumbered()
        {
            var jump = new ActionJumpToStep(3, 4);
            var vm = new ActionJumpToStepViewModel(jump);

            // A move: old numbers [1,3,2,4] become [1,2,3,4], so the jump to old 3 goes to 2.
            vm.UpdateStepReferences(new List<int> { 1, 3, 2, 4 }, new List<int> { 1, 2, 3, 4 });
            Assert.Equal(2, jump.Step);

            // A duplicate of step 2 at the end: old [1,2,3,2] become [1,2,3,4]; the first match
            // wins, so the jump stays on the original step.
            vm.UpdateStepReferences(new List<int> { 1, 2, 3, 2 }, new List<int> { 1, 2, 3, 4 });
            Assert.Equal(2, jump.Step);
            // After renumbering, no error is reported on Step.
            Assert.Equal("", vm["Step"]);
        }

        [Fact]
        public void DuplicatedDioTriggerKeepsItsPinStates()
        {
            var dio = new DIOConfig();
            dio.Pins[1].Status = PinStatus.Input;
            dio.Pins[3].Status = PinStatus.Input;
            var trigger = new SequenceTriggerDIO(dio);
            trigger.Pins[0].State = PinState.High;
            // The trigger holds exactly two pins, matching the two pins set to Input.
            trigger.Pins[1].State = PinState.Low;

            var copy = (SequenceTriggerDIO)trigger.Duplicate();

            Assert.Equal(new[] { PinState.High, PinState.Low }, copy.Pins.Select(p => p.State));
        }

        [Fact]
        public void PinAndJumpTargetEditsReachTheStepAsAChange()
        {
            var dio = new DIOConfig();
            dio.Pins[1].Status = PinStatus.Input;
            var trigger = new SequenceTriggerDIO(dio);
            var condition = new ConditionExternalInputDIO(dio);
            var jump = new ActionJumpToStep(1, 3);
            // Clears the change flags left from construction, so that only the edits below raise
            // HasChanged.
            trigger.ResetHasChanged();
            condition.ResetHasChanged();
            jump.ResetHasChanged();

            // The step marks itself changed when a part raises "HasChanged".
            var changed = new List<object>();
            foreach (ModelBase part in new ModelBase[] { trigger, condition, jump })
            {
                part.PropertyChanged += (sender, e) => { if (e.PropertyName == "HasChanged") changed.Add(sender); };
            }
            trigger.Pins[0].State = PinState.High;
            condition.Pins[0].State = PinState.Low;
            jump.Step = 3;

            // Distinct allows one edit to raise HasChanged more than once; the order must follow
            // the edits.
            Assert.Equal(new object[] { trigger, condition, jump }, changed.Distinct());
        }

        [Fact]
        public void ShapeSetThroughExtShapeDrivesTheEditor()
        {
            var settings = new Instrument.GenericInstrument();
            SteadySourceShape Steady() => new SteadySourceShape(MeasurementType.Voltage, new MultiplierNone(), 1, new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SV),
                new VoltageRangeAuto(settings), new MeasurementCount(true, 100000) { Value = "100" }, CHNL_MODE.CHNL_MODE_SV, true, true, settings, "");
            SteadySourceShape first = Steady(), second = Steady();
            var vm = new SMU.ViewModel.SteadySourceShapeViewModel(first);
            // The editor is built over first, then pointed at second; only edits to second are
            // expected to raise ShapeLevelValue.
            vm.ExtShape = second;
            int raised = 0;
            vm.PropertyChanged += (sender, e) => { if (e.PropertyName == "ShapeLevelValue") raised++; };

            first.Level.Value = "2V";
            Assert.Equal(0, raised);
            second.Level.Value = "3V";
            Assert.Equal(1, raised);
        }
    }
}
