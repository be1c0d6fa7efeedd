/*
 * Measurement-control option contract exposing Name and Info text.
 */
namespace SMU.Model
{
    public interface IMeasurementControl
    {
        string Info { get; }
        string Name { get; }
    }
}
