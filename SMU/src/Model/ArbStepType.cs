/*
 * Lists the shapes an arb step can take, with fixed values 0 to 4.
 */
namespace SMU.Model
{
    public enum ArbStepType
    {
        Step = 0,
        Sine = 1,
        Ramp = 2,
        Saw = 3,
        Square = 4
    }
}
