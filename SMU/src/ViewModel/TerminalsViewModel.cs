using SMU.Model;
using System.Collections.ObjectModel;

namespace SMU.ViewModel
{
    //Class defining the terminals
    public class TerminalsViewModel : ViewModelBase
    {        
        /// <summary>
        /// Builds the three wiring choices and puts the given instance in place of the matching
        /// default, so the current selection is found in Items by reference.
        /// </summary>
        public TerminalsViewModel(Model.ITerminals terminals)
        {
            var items = new ObservableCollection<ITerminals>();
            // The exact type is compared, so a subclass of TwoWire would not replace the default;
            // it would be left out of the list.
            items.Add(terminals.GetType() == typeof(TwoWire) ? terminals : new TwoWire());
            items.Add(terminals.GetType() == typeof(TwoWireGuard) ? terminals : new TwoWireGuard());
            items.Add(terminals.GetType() == typeof(FourWire) ? terminals : new FourWire());

            // Items is set before Terminals so the bound selector already holds the selected
            // object when the selection arrives.
            this.Items = items; //This is added so we dont get issues with the terminals not in the list
            this.Terminals = terminals;
            RaisePropertyChanged("Terminals");
        }

        /// <summary>
        /// This is the error message in maintained by the Interface IDataErrorInfo.
        /// Equal "" if ok otherwise an error message.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override string this[string columnName]
        {
            get
            {
                // Terminal choices never report a validation error.
                return "";
            }
        }

        #region Terminals
        private Model.ITerminals terminals;
        public Model.ITerminals Terminals
        {
            get { return this.terminals;}
            set
            {
                terminals = value;
                RaisePropertyChanged("Terminals");
            }
        }

        private ObservableCollection<ITerminals> items;
        public ObservableCollection<ITerminals> Items
        {
            get { return this.items;}
            set
            {
                items = value;
                RaisePropertyChanged("Items");
            }
        }
        #endregion
        public override void OpenAllExpanders(bool open)
        {
            
        }
    }
}
