/*
 * Represents one entry of a source level list: a SteadySource that also keeps its position in the
 * list and reports validation through IDataErrorInfo, so a bound editor can flag a bad level. The
 * list shape creates these points and numbers them in order.
 */
using System;
using Instrument;

namespace SMU.Model
{
    public class ListPoint : SteadySource, System.ComponentModel.IDataErrorInfo
    {
        #region Parameters
        private int index;
        #endregion

        #region Construction
        public ListPoint(MeasurementType type, IMultiplier multiplier, double level, CurrentRange currentRange, VoltageRange voltageRange, int index, bool allowNegative, bool allowZero, GenericInstrument settings, CHNL_MODE mode)
            : base(type, multiplier, level, currentRange, voltageRange, settings, "Level",mode, false, allowNegative, allowZero)
        {
            Index = index;
        }
        #endregion

        #region IDataErrorInfo Members
        /// <summary>
        /// Only the "Value" column is checked, using the inherited IsValidValue and ErrorMessage;
        /// an empty string means no error, and every other column name reports none.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Value":
                        {
                            return IsValidValue(Value) ? "" : ErrorMessage;
                        }
                    default:
                        return "";
                }
            }
        }

        public string Error
        {
            get { return ""; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Wraps the inherited Value and raises its own notification only when the text actually
        /// differs.
        /// </summary>
        public string PointValue
        {
            get { return Value; }
            set
            {
                if (PointValue != value)
                {
                    Value = value;
                    RaisePropertyChanged("PointValue");
                }
            }
        }

        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                RaisePropertyChanged("Index");
            }
        }
        #endregion
    }
}
