/*
 * Terminal option contract exposing Name and Info text.
 */
namespace SMU.Model
{
    public interface ITerminals
    {
        string Info { get; }
        string Name { get; }
    }
}
