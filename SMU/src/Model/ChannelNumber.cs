/*
 * Channel identifiers: None is 0, and the only channel, Channel1, is 1.
 */
namespace SMU.Model
{
    #region ChannelNumber
    public enum ChannelNumber : int
    {
        None = 0,
        Channel1 = 1
    };
    #endregion
}
