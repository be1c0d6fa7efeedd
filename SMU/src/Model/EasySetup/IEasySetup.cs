/*
 * Contract exposing Name and Info text plus the standard PropertyChanged event.
 */
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public interface IEasySetup
    {
        event PropertyChangedEventHandler PropertyChanged;
        string Info { get; }
        string Name { get; }
    }
}
