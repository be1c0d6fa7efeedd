using System.Collections.Generic;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// ViewModel for the Sorting None concrete class.
    /// </summary>
    public class SortingNoneViewModel : ViewModelBase, ISortingViewModel
    {
        /// <summary>
        /// Placeholder sorting with no user settings.
        /// </summary>
        private SortingNone sorting;

        /// <summary>
        /// Construct for SortingNoneViewModel
        /// </summary>
        /// <param name="sorting">Sorting object inheriting from ISorting</param>
        public SortingNoneViewModel(SortingNone sorting)
        {
            Sorting = sorting;
        }

        /// <summary>
        /// Error reporting by property, will report on sorting properties.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override string this[string columnName]
        {
            get
            {
                // There are no sorting fields, so every column reports no error.
                string result = "";
                return result;
            }
        }

        /// <summary>
        /// Sorting object, knows how to bin to input value, there are limits and stepping that is defined at construction.
        /// </summary>
        public SortingNone Sorting
        {
            get { return sorting; }
            // There is no equality check, so assigning the same object still raises a change.
            set
            {
                sorting = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ISorting construct required by ISortingViewModel
        /// </summary>
        public ISorting iSorting { get => Sorting; }

        /// <summary>
        /// These pass straight through to the model. FullInfo comes from the sorting object itself,
        /// whereas the math base class builds Name + ": " + Info.
        /// </summary>
        public string Name { get { return Sorting.Name; } }
        public string Info { get { return Sorting.Info; } }
        public string FullInfo { get { return Sorting.FullInfo; } }

        /// <summary>
        ///  Determines if valid based on this or child view-models construction.
        /// </summary>
        /// <param name="ErrorMessages"> </param>
        /// <returns></returns>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool result = true;
            // Unlike MathNoneViewModel, this still appends "None>" and runs CheckRules, so
            // base-class rules apply even with no settings.
            path += "None>";
            result &= CheckRules(ref ErrorMessages, path);
            return result;
        }

        /// <summary>
        /// Add for consistency so that all the sequence controls can be opened & closed in one go.
        /// </summary>
        /// <param name="open">Open, or close, the expander based on this param.</param>
        public override void OpenAllExpanders(bool open)
        {
            //Nothing is done
        }
    }

}
