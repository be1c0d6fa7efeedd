/*
 * Two choices, Settings at 0 and Menu at 1, stored as int.
 */
namespace SMU.Model
{
    public enum ShowControls : int
    {
        Settings = 0,
        Menu
    };
}
