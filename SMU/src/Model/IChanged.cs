/*
 * Single-method contract whose Changed() call answers with a bool.
 */
namespace SMU.Model
{
    public interface IChanged
    {
        bool Changed();
    }
}
