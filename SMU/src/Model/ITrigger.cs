/*
 * Trigger option contract exposing Name and Info text.
 */
namespace SMU.Model
{
    public interface ITrigger
    {
        string Info { get; }
        string Name { get; }
    }
}
