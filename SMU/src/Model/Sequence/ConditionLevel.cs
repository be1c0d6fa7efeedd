/*
 * Base for conditions bound to an instrument. It keeps the settings given at construction, exposes
 * them through Settings, and lets SetInstrument replace them.
 */
using Instrument;

namespace SMU.Model.Sequence
{
    public abstract class ConditionLevel : ConditionBase
    {
        GenericInstrument settings;

        public ConditionLevel(GenericInstrument settings)
        {
            this.settings = settings;
        }

        public override GenericInstrument Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Replaces the settings between BeginInit and EndInit and always returns an empty string.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            this.settings = settings;
            EndInit();
            return "";
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }
        public override string ToString()
        {
            return Name;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }
    }
}
