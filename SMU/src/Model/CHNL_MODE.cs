/*
 * Lists the channel operating modes as ints counting up from 0 in declaration order, so
 * CHNL_MODE_MHR is 8, SEQUENCE is 9 and NONE is 10. Each mode carries a short StringValue label, a
 * ModeReturned token and a Description text.
 */
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    public enum CHNL_MODE : int
    {
        [StringValue("SV Mode"), ModeReturned("SOURCEVOLT"), Description("Source Voltage")]
        CHNL_MODE_SV = 0,
        [StringValue("SC Mode"), ModeReturned("SOURCECURR"), Description("Source Current")]
        CHNL_MODE_SC,
        [StringValue("LC Mode"), ModeReturned("LOADCURR"), Description("Load Current")]
        CHNL_MODE_LC,
        [StringValue("LR Mode"), ModeReturned("LOADRES"), Description("Load Resistance")]
        CHNL_MODE_LR,
        [StringValue("LP Mode"), ModeReturned("LOADPOW"), Description("Load Power")]
        CHNL_MODE_LP,
        [StringValue("MV Mode"), ModeReturned("MEASUREVOLT"), Description("Measure Voltage")]
        CHNL_MODE_MV,
        [StringValue("MC Mode"), ModeReturned("MEASURECURR"), Description("Measure Current")]
        CHNL_MODE_MC,
        [StringValue("MR Mode"), ModeReturned("MEASURERES"), Description("Measure Resistance")]
        CHNL_MODE_MR,
        [StringValue("MHR Mode"), ModeReturned("MEASUREHRES"), Description("Measure High")]
        CHNL_MODE_MHR,
        /// <summary>
        /// SEQUENCE and NONE have no ModeReturned attribute, and both the label and the description
        /// of NONE are empty.
        /// </summary>
        [StringValue("Sequence"), Description("Sequence")]
        SEQUENCE,
        [StringValue(""), Description("")]
        NONE,
    };
}
