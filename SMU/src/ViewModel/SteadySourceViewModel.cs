/*
 * Presents a SteadySource model's value to the view as text, keeps the view in step with the model
 * and checks the value against the model's limits. Setting Source moves the change handler from
 * the old model to the new one, so model changes to Value or Settings are announced again as
 * SourceValue. The indexer gives error text for each property, and GetIsValid collects it under a
 * "Level>" path.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SMU.ViewModel
{
    public class SteadySourceViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        #region Values for the View to Bind to
        /// <summary>
        /// This holds a source model.
        /// </summary>
        private Model.SteadySource source;

        public SteadySourceViewModel(Model.SteadySource source)
        {
            // Going through the property setter rather than the field attaches the model's change
            // handler.
            this.Source = source;
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both cases announce SourceValue again, so the view reads the value and its error
                // text again.
                case "Value":
                case "Settings":
                    {
                        RaisePropertyChanged("SourceValue");
                    }
                    break;
            }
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
                 
                switch (columnName)
                {
                    case "SourceValue":
                        // An empty string means no error; otherwise the message shows the model's
                        // Limits.
                        if (Source.IsValidValue(Source.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return string.Format("Level, please enter a value in the range: {0}", Source.Limits);
                        }
                }
                return "";
            }
        }

        /// <summary>
        /// Define the Value property to bind to.
        /// </summary>
        public string SourceValue
        {
            get { return Source.Value;}
            set
            {
                // Equal text is skipped, so writing back the same value raises no notification.
                if (this.SourceValue != value)
                {
                    Source.Value = value;
                    RaisePropertyChanged("SourceValue");
                }

            }
        }          
        #endregion 

        #region SteadySource
        public Model.SteadySource Source 
        { 
            get { return this.source;}
            set
            {
                // Unhooking the old model first stops it from driving this view model after it is
                // replaced; the new value must be non-null because the handler is attached to it
                // directly.
                if (source != null)
                {
                    source.PropertyChanged -= Source_PropertyChanged;
                }
                this.source = value;
                source.PropertyChanged += Source_PropertyChanged;
                RaisePropertyChanged("Source");
            }
        }

        public string Value
        {
            get
            {
                return source.Value;
            }
            set
            {
                if (source.Value != value)
                {
                    source.Value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }
        #endregion

        public override void OpenAllExpanders(bool open)
        {
            
        }

        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool IsValid = true;

            // For example, a path of "Output>" becomes "Output>Level>" for every message added
            // below.
            path = path + $"Level>";

            // The non-short-circuit & runs both checks even when the first fails, so every error
            // message is collected.
            IsValid = IsValid & CheckRules(ref ErrorMessages, path)
                & ValidItem(nameof(SourceValue), ref ErrorMessages, path);
            return IsValid;
        }      
    }
}
