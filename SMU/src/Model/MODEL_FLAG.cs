/*
 * Model flags with two members, valued 0 and 1 and stored as int.
 */
namespace SMU.Model
{
    public enum MODEL_FLAG : int
    {
        MODEL_SMU4201 = 0,
        MODEL_SMU4001
    };
}
