/*
 * Internal enums for measurement control, bin and tolerance selections, each ending in a NUM_
 * count member.
 */
namespace SMU.Model
{
	enum MEASUREMENT_CONTROL : int
	{
		MEAS_CONTROL_AUTO_OFF = 0,
		MEAS_CONTROL_CONTINUOUS,
		NUM_MEAS_CONTROL_CHOICES,
	};

	enum MEASUREMENT_BIN_SELECTION : int
	{
		MEAS_BIN_SELEC_VOLTAGE = 0,
		MEAS_BIN_SELEC_CURRENT,
		NUM_BIN_MEAS_SELEC,
	}
	;
	enum MEASUREMENT_TOL_SELECTION : int
	{
		MEAS_TOL_SELEC_VOLTAGE = 0,
		MEAS_TOL_SELEC_CURRENT,
		NUM_TOL_MEAS_SELEC,
	};

}
