/*
 * Off-state option contract exposing Name, Info and FullInfo text.
 */
namespace SMU.Model
{
	public interface IOffState
	{
		string Info { get; }
		string FullInfo { get; }
		string Name { get; }
	}
}
