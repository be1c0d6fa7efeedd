using System.Collections.Generic;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// Abstract base class for the Math view models. Handles all of the details common to all of the different math throughout the model.
    /// </summary>
    public abstract class MathViewModelBase : ViewModelBase, IMathViewModel
    {
        /// <summary>
        /// Abstract reference to the IMath defined in the Model.
        /// </summary>
        public abstract IMath iMath { get; }

        /// <summary>
        /// Read-only Name, implementes IMathViewModel to allow simple/full reflection bindings
        /// </summary>
        public string Name { get { return iMath.Name; } }

        /// <summary>
        /// Read-only Info, implementes IMathViewModel to allow simple/full reflection bindings
        /// </summary>
        public string Info { get { return iMath.Info; } }

        /// <summary>
        /// Read-only FullInfo, implementes IMathViewModel to allow simple/full reflection bindings-- equal to Name : Info
        /// </summary>
        public string FullInfo { get { return Name + ": " + Info; } }

        /// <summary>
        /// Math measurement type, '?' if doesn't apply.
        /// </summary>
        public MeasurementType MeasurementType { get; private set; }

        /// <summary>
        /// Add for consistency so that all the sequence controls can be opened & closed in one go.
        /// </summary>
        /// <param name="open">Open, or close, the expander based on this param.</param>
        public override void OpenAllExpanders(bool open)
        {
            //Nothing is done
        }

        /// <summary>
        /// Derived class can decide the rules surrounding that value's integrity. Typical derivation returns value of 'true' after exec'ing 'CheckRules()' useful, if a derived class contains a chain of view models.
        /// </summary>
        /// <param name="ErrorMessages">Error message construct. Reference passed down through contructor chain to thread the original caller.</param>
        /// <param name="path">error message path to clarify the authors details regarding the source of an error.</param>
        /// <returns>'true' if this derived class and it's contents all are valid.</returns>
        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);
    }
}
