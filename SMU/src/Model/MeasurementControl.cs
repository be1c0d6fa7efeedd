using Instrument;
using System;

namespace SMU.Model
{
    /// <summary>
    ///     Off measurement control
    /// </summary>
    /// <seealso cref="IMeasurementControl" />
    public class MeasurementControlOff : IMeasurementControl
    {
        /// <summary>
        ///     Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Info
        {
            get
            {
                // Selecting this returns the output to its off state after the final reading.
                return "The output switches off once the last measurement is performed";
            }
        }

        /// <summary>
        ///     Gets the name of this control.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Name and ToString share one string, so renaming the control changes what is
                // displayed and any comparison by name.
                return ToString();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "OFF";
        }
    }

    /// <summary>
    /// Constant level maintained measurement control
    /// </summary>
    /// <seealso cref="IMeasurementControl" />
    public class MeasurementControlConstantLevel : IMeasurementControl
    {
        /// <summary>
        ///     Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Info
        {
            get
            {
                // Selecting this holds the output at the last sourced level after the measurements
                // end.
                return "The unit keeps sourcing the last level measured";
            }
        }

        /// <summary>
        ///     Gets the name of this control.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "Constant Level";
        }
    }
}
