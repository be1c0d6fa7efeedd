/*
 * Source shape choices, steady to pulsed sweep, and the ShapePart names Start, End, StepSize and
 * TotalPoints.
 */
namespace SMU.Model
{
	enum SOURCE_SHAPE : int
	{
		SHAPE_STEADY = 0,
		SHAPE_PULSED,
		SHAPE_SWEEP,
		SHAPE_LIST,
		SHAPE_PULSED_SWEEP,
		NUM_SHAPE_SELECTIONS
	};

	enum ShapePart
	{
		Start,
		End,
		StepSize,
		TotalPoints
	}
}
