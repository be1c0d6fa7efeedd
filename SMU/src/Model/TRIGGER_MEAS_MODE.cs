/*
 * Byte-sized trigger measurement modes: disabled, per level or per shape repeat, plus a count.
 */
namespace SMU.Model
{
	public enum TRIGGER_MEAS_MODE : byte
	{
		TRIGGER_MEAS_DISABLED = 0,
		TRIGGER_MEAS_PER_LEVEL,
		TRIGGER_MEAS_PER_SHAPE_REPEAT,
		NUM_TRIGGER_MEAS_SELEC
	};
}
