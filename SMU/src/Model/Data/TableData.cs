/*
 * Table of measurement rows for one axis pairing, with a display name for each axis. An axis set
 * to Expression takes its name from the matching Expression object; any other axis takes it from
 * Helpers.GetStringValue on the enum value. Each AddRow overload builds a TableRow and appends it
 * to Rows, whose collection notifies its own listeners.
 */
using MvvmHelper;
using System.Collections.ObjectModel;

namespace SMU.Model.Data
{
    public class TableData : ObservableObject
    {
        private string name;
        private  XAxisOptions xAxis;
        private YAxisOptions yAxis;
        private ObservableCollection<TableRow> rows;
        private Expression xAxisExpression;
        private Expression yAxisExpression;
        // CONSTRUCTORS

        public TableData(XAxisOptions xAxis, YAxisOptions yAxis, string name, Expression xAxisExpression, Expression yAxisExpression)
        {
            Name = name;
            XAxis = xAxis;
            YAxis = yAxis;
            // The collection is assigned to the field directly, so construction raises no Rows
            // notification; the two expressions are kept only here and have no setter.
            rows = new ObservableCollection<TableRow>();
            this.xAxisExpression = xAxisExpression;
            this.yAxisExpression = yAxisExpression;
        }


        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name", false);
            }
        }

        public XAxisOptions XAxis
        {
            get { return xAxis; }
            set
            {
                xAxis = value;
                RaisePropertyChanged("XAxis", false);
                // XAxisName is derived from XAxis, so it is raised as well to keep bound axis
                // labels in step.
                RaisePropertyChanged("XAxisName", false);
            }
        }

        public string XAxisName
        {
            get
            {
                // Nothing here announces a change in the expression's Value; only a change of
                // XAxis raises XAxisName.
                if (xAxis == XAxisOptions.Expression)
                {
                    return xAxisExpression.Value;
                } else
                {
                    return Helpers.GetStringValue(xAxis);
                }
            }
        }

        public YAxisOptions YAxis
        {
            get { return yAxis; }
            set
            {
                yAxis = value;
                RaisePropertyChanged("YAxis", false);
                RaisePropertyChanged("YAxisName", false);
            }
        }

        public string YAxisName
        {
            get
            {
                if (yAxis == YAxisOptions.Expression)
                {
                    return yAxisExpression.Value;
                }
                else
                {
                    return Helpers.GetStringValue(yAxis);
                }
            }
        }
        public ObservableCollection<TableRow> Rows
        {
            get { return rows; }
            set 
            {
                // Replacing the collection notifies Rows, and later AddRow calls append to the new
                // collection.
                rows = value;
                RaisePropertyChanged("Rows", false);
            }
        }
        /// <summary>
        /// Each overload passes its arguments unchanged to the matching TableRow constructor and
        /// appends the row at the end.
        /// </summary>
        public void AddRow(uint index, uint step, uint repeat, DateTime timeStamp, double y)
        {
            TableRow newRow = new TableRow(index, step, repeat, timeStamp, y);
            Rows.Add(newRow);
        }

        public void AddRow(uint index, uint step, uint repeat, TimeSpan timeSpan, double y)
        {
            TableRow newRow = new TableRow(index, step, repeat, timeSpan, y);
            Rows.Add(newRow);
        }

        /// <summary>
        /// This overload also hands the axis choices to the row along with plain numeric x and y.
        /// </summary>
        public void AddRow(uint index, uint step, uint repeat, double x, double y, XAxisOptions xAxis, YAxisOptions yAxis)
        {
            TableRow newRow = new TableRow(index, step, repeat, x, y, xAxis, yAxis);
            Rows.Add(newRow);
        }

        /// <summary>
        /// Returns the row count, which is 0 for an empty table.
        /// </summary>
        public int GetMaxIndex()
        {
            return Rows.Count;
        }
    }
}
