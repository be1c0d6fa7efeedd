/*
 * SortingNone is the ISorting choice that performs no sorting. It only remembers the primary and
 * secondary measurement types, reports zero for Min and Max, has no instrument settings and
 * ignores range changes. Its fixed strings present it as "None" for display.
 */
using Instrument;


namespace SMU.Model
{
    public class SortingNone : ModelBase, ISorting
    {
        private MeasurementType primaryMeasurement, secondaryMeasurement;

        public SortingNone(MeasurementType primary, MeasurementType secondary)
        {
            this.primaryMeasurement = primary;
            this.secondaryMeasurement = secondary;
        }

        public override double Min
        {
            get
            {
                return 0.0;
            }
        }

        public override double Max
        {
            get
            {
                return 0.0;
            }
        }

        public string Name
        {
            get
            {
                return ToString();
            }
        }

        public string Info
        {
            get
            {
                return "Sorting not performed";
            }
        }

        public string FullInfo
        {            
            get
            {
                return "None: Sorting not performed";
            }
        }

        /// <summary>
        /// No settings belong to this choice, so callers get null here.
        /// </summary>
        public Instrument.GenericInstrument Settings
        {
            get
            {
                return null;
            }
        }

        #region IUnits
        public MeasurementType PrimaryMeasurement
        {
            get
            {
                return primaryMeasurement;
            }
        }

        public MeasurementType SecondaryMeasurement
        {
            get
            {
                return secondaryMeasurement;
            }
        }
        #endregion

        /// <summary>
        /// Only the inherited flag is cleared, as there are no child limits to reset.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "None";
        }

        /// <summary>
        /// No limits exist to rescale, so both range setters do nothing and raise no events.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
        }


        /// <summary>
        /// When primary is true the type becomes the primary measurement, otherwise the secondary
        /// one; no event is raised.
        /// </summary>
        public void SetMeasurementType(MeasurementType measurementType, bool primary)
        {
            if (primary)
                primaryMeasurement = measurementType;
            else
                secondaryMeasurement = measurementType;
        }

        /// <summary>
        /// Applying an instrument changes nothing and yields an empty message string.
        /// </summary>
        public string SetInstrument(Instrument.GenericInstrument settings)
        {
            return "";
        }

        public override bool Changed()
        {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }
    }
}
