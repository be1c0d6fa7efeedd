/*
 * Terminal choices stored as bytes; NUM_TERMINALS, value 3, counts the real choices.
 */
namespace SMU.Model
{
    public enum CHNL_TERMINALS : byte
    {
        TERMINALS_2w = 0,
        TERMINALS_2w_G,
        TERMINALS_4w,
        NUM_TERMINALS
    }
}
