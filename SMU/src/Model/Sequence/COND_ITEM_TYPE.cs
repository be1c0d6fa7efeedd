/*
 * Condition item kinds: none, level measurement, external input and timeout, plus a count.
 */
namespace SMU.Model.Sequence
{
	public enum COND_ITEM_TYPE :int
	{
		COND_ITEM_TYPE_NO_ITEM =0,
		COND_ITEM_TYPE_COND_LEVEL_MEAS,
		COND_ITEM_TYPE_COND_EXTERNAL_INPUT,
		COND_ITEM_TYPE_COND_TIMEOUT,
		COND_ITEM_TYPE_ITEMS
	};
}
