/*
 * Same three text members as IOffState, for the off-state measurement option.
 */
namespace SMU.Model
{
    public interface IOffStateMeas
    {
        string Info { get;  }
        string FullInfo { get; }
        string Name { get; }
    }
}
