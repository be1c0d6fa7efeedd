/*
 * Grouping choices None, Split and NewSeries, valued 0 to 2, each with a display string.
 */
namespace SMU.Model.Data
{
    #region GraphGroup
    public enum GraphGroup : int
    {
        [StringValue("None")]
        None = 0,
        [StringValue("Split")]
        Split,
        [StringValue("New Series")]
        NewSeries
    }
    #endregion
}
