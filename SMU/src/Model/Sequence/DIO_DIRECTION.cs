namespace SMU.Model.Sequence
{
    #region DIODirection
    /// <summary>
    /// The direction of the DIO port.
    /// </summary>
    public enum DIO_DIRECTION : int
    {
        /// <summary>
        /// The DIO port is disabled and low.
        /// </summary>
        DIO_DISABLED = 0,

        /// <summary>
        /// The DIO port is an input port.
        /// </summary>
        DIO_INPUT,

        /// <summary>
        /// The DIO port is an output port.
        /// </summary>
        DIO_OUTPUT
    }
    #endregion
}
