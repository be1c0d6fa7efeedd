using System.ComponentModel;

namespace SMU.Model.Sequence
{
    #region DIOAction
    /// <summary>
    /// The action on the DIO.
    /// </summary>
    public enum DIO_ACTION : int
    {
        /// <summary>
        /// Input: Trigger on rising edge.
        /// Output: Resting state high.
        /// </summary>
        [StringValue("Active High"), Description("Input: Trigger on rising edge.\r\nOutput: Resting state high.")]
        DIO_ACTIVE_HIGH = 0,
        /// <summary>
        /// Input: Trigger on falling edge.
        /// Output: Resting state low.
        /// </summary>
        [StringValue("Active Low"), Description("Input: Trigger on falling edge.\r\nOutput: Resting state low.")]
        DIO_ACTIVE_LOW
    }
    #endregion
}
