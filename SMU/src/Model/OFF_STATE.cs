/*
 * Internal enums of off-state choices and off-state measurement on or off selections.
 */
namespace SMU.Model
{
	enum OFF_STATE : int
	{
		OFF_OPEN = 0,
		OFF_HiZ,
		OFF_WEAK_0V,
		OFF_ZERO,
		NUM_OFF_STATES,
	};
	enum OFF_STATE_MEAS_SEL : int
	{
		OFF_MEAS_ON = 0,
		OFF_MEAS_OFF,
		OFF_MEAS_CHOICES,
	};	
}
