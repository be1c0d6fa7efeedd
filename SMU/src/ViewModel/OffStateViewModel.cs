/*
 * Presents a choice of four off-state objects, one per concrete type. The instance passed in takes
 * the slot of its exact type, so OffState refers to an element of Items rather than to an equal
 * but separate copy.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace SMU.ViewModel;

using SMU.Model;

public class OffStateViewModel : ViewModelBase
{
    #region Fields

    private IOffState offState;
    private ObservableCollection<IOffState> items;

    #endregion

    #region Constructors

    public OffStateViewModel(IOffState offState)
    {
        // The types are compared exactly, so an instance of a derived type matches no slot; then
        // all four entries are fresh and OffState is not among Items.
        Items = new()
        {
            offState.GetType() == typeof(OpenOffState) ? offState : new OpenOffState(),
            offState.GetType() == typeof(HiZOffState) ? offState : new HiZOffState(),
            offState.GetType() == typeof(ZeroV100uAOffState) ? offState : new ZeroV100uAOffState(),
            offState.GetType() == typeof(ZeroOffState) ? offState : new ZeroOffState(),
        };
        OffState = offState;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Reports no validation error for any column.
    /// </summary>
    override public string this[string columnName]
    {
        get => "";
    }

    public IOffState OffState
    {
        get => offState;
        set
        {
            offState = value;
            this.RaisePropertyChanged("OffState");
        }
    }

    public ObservableCollection<IOffState> Items
    {
        get => items;
        set
        {
            items = value;
            this.RaisePropertyChanged("Items");
        }
    }
    #endregion

    #region Functions

    override public void OpenAllExpanders(bool open)
    {
    }
    #endregion
}
