/*
 * Builds an OxyPlot graph and two tables in which each series comes from a single dataset, using
 * the axis choices held by the base class. BuildGraph rebuilds the axes first (date-time, linear
 * or log x; optional linear or log left and right y axes). It then clears the series and, for
 * every dataset flagged for this plot's primary or secondary axis, hands its points to
 * AddDataToGraph with the matching axis key, groups and a shared colour counter. BuildTable uses
 * the same flags to fill one table per y axis. Rename and remove commands act on SelectedDataSet
 * and are enabled only while it is set.
 */
using MvvmHelper;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SMU.Model.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SMU.ViewModel.Data
{
    /// <summary>
    /// Graph setup in which each series comes from one dataset; the base class supplies DataSets,
    /// the axis options, expressions and step and repeat groups used below.
    /// </summary>
    public class GraphSetupOneDatasetViewModel : GraphSetupBaseViewModel
    {

        #region Data

        private List<GraphData> graphData;
        /// <summary>
        /// Dataset the rename and remove commands act on; while it is null both commands are
        /// disabled.
        /// </summary>
        private DataViewModel selectedDataSet;

        #endregion

        #region Constructors
        /// <summary>
        /// The dataset collection is passed to the base class and exposed there as DataSets, so
        /// removals here change the same collection the caller holds.
        /// </summary>
        public GraphSetupOneDatasetViewModel(ObservableCollection<DataViewModel> dataSets, int plotNumber) : base(dataSets, "One Dataset", "Each series comes from one dataset", plotNumber)
        {

        }
        #endregion

        #region Commands

        /// <summary>
        /// Command to remove a dataset for a graph
        /// </summary>
        public RelayCommand DataSetRemove
        {
            get
            {
                // A new command is built on every read; its CanExecute checks SelectedDataSet each
                // time it is queried.
                return new RelayCommand(p => DataSetRemoveExecute(), p => CanDataSetRemove());
            }
        }


        public RelayCommand DataSetRename
        {
            get
            {
                return new RelayCommand(p => DataSetRenameExecute(), p => CanDataSetRename());
            }
        }
        public DataViewModel SelectedDataSet
        {
            get
            {
                return selectedDataSet;
            }
            set
            {
                // Notification is raised only when the reference changes, so assigning the same
                // dataset again raises nothing.
                if (selectedDataSet != value)
                {
                    selectedDataSet = value;
                    RaisePropertyChanged("SelectedDataSet");
                }
            }
        }

        public List<GraphData> GraphData
        {
            get
            {
                return graphData;
            }
            set
            {
                if (graphData != value)
                {
                    graphData = value;
                    RaisePropertyChanged("GraphData");
                }
            }
        }

        /// <summary>
        /// Opens a name dialog prefilled with the dataset's current Filename. Only the Apply
        /// callback writes the new name back; the close callback just closes, so the old name
        /// stays. Errors raised while building or showing the dialog are logged and reported in a
        /// warning box.
        /// </summary>
        private void DataSetRenameExecute()
        {
            if (SelectedDataSet != null)
            {
                try
                {
                    DataSetNameViewModel um = new DataSetNameViewModel();
                    um.NewName = SelectedDataSet.Filename;
                    um.OnApply = delegate (DataSetNameViewModel sender)
                    {
                        SelectedDataSet.Filename = sender.NewName;
                        // The rename changes a property of the dataset, not the reference, so
                        // SelectedDataSet is raised explicitly for views bound through it to read
                        // the new name.
                        RaisePropertyChanged("SelectedDataSet");
                        sender.Close();
                    };
                    um.OnCloseRequest = delegate (DataSetNameViewModel sender)
                     {
                         sender.Close();
                     };

                    // The dialog is shown through the main window's shared dialog collection
                    // rather than as a separate window.
                    um.Show(MainWindowViewModel.Instance.Dialogs);
                

                }
                catch(Exception ex)
                {
                    // Logged to the debug queue as a GUI error before the user sees the message
                    // box.
                    Utility.DebugQueue.Instance.Add(Utility.DebugQueue.DiagDebugType.Error, Utility.DebugQueue.DiagSource.GUI, "SetDataSetName", "SetDataSetName failed : " + ex.Message);
                    MessageBoxViewModel vm = new MessageBoxViewModel("Error setting dataset name:\n" + ex.Message, "Failed to set dataset name");
                    vm.Buttons =System.Windows.MessageBoxButton.OK;
                    vm.Image = System.Windows.MessageBoxImage.Warning;
                    vm.Show(MainWindowViewModel.Instance.Dialogs);
                }

            }


        }

        private bool CanDataSetRename()
        {
            if (SelectedDataSet != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the selected dataset from the shared DataSets collection.
        /// </summary>
        private void DataSetRemoveExecute()
        {
            if (SelectedDataSet != null)
            {
                DataSets.Remove(SelectedDataSet);
            }
        }

        private bool CanDataSetRemove()
        {
            if (SelectedDataSet != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Base over-rides
        /// <summary>
        /// Rebuilds the plot from scratch: axes are cleared and recreated, then series are cleared
        /// and re-added. Each axis is created under a key string, and the same key is handed to
        /// AddDataToGraph for the series meant to use it.
        /// </summary>
        public override void BuildGraph(PlotModel pm, int plotNumber)
        {
            // Passed by ref to every AddDataToGraph call, so colour choice continues across
            // datasets and both y axes. It restarts at zero on each build, so colours follow
            // dataset order.
            int color_index = 0;

            string xaxisString = "xAxis";
            string yAxis1String = "yAxis1";
            string yAxis2String = "yAxis2";

            // Clearing first keeps repeated builds from stacking duplicate axes on the model.
            pm.Axes.Clear();

            // Absolute time always gets a date-time axis labelled HH:mm:ss with second intervals;
            // XAxisType is ignored in this case.
            if (XAxis == XAxisOptions.AbsoluteTime)
            {
                DateTimeAxis dtaxis = new DateTimeAxis();
                dtaxis.Key = xaxisString;
                dtaxis.StringFormat = "HH:mm:ss";
                dtaxis.MinorGridlineStyle = LineStyle.Dot;
                dtaxis.IntervalType = DateTimeIntervalType.Seconds;
                dtaxis.MinorIntervalType = DateTimeIntervalType.Seconds;
                dtaxis.MajorGridlineColor = OxyColors.LightGray;
                dtaxis.MajorGridlineStyle = LineStyle.Dot;
                dtaxis.Position = AxisPosition.Bottom;
                dtaxis.AxislineColor = OxyColors.White;
                dtaxis.TicklineColor = OxyColors.White;
                dtaxis.Title = "Absolute Time";
                pm.Axes.Add(dtaxis);
            }
            else
            {
                // The title comes from the enum's string value. For an expression it is replaced
                // by the expression text, e.g. "Expression (V*I)".
                string xAxisTitle = Model.Helpers.GetStringValue(XAxis);
                if (XAxis == XAxisOptions.Expression)
                {
                    xAxisTitle = "Expression (" + XAxisExpression + ")";
                }

                switch (XAxisType)
                {
                    case AxisType.Linear:
                    // Default shares the linear branch, so any axis type other than Log gives a
                    // linear axis.
                    default:
                        LinearAxis laxis = new LinearAxis();
                        laxis.Key = xaxisString;
                        laxis.Title = xAxisTitle;
                        laxis.MajorGridlineColor = OxyColors.LightGray;
                        laxis.MajorGridlineStyle = LineStyle.Dot;
                        laxis.Position = AxisPosition.Bottom;
                        laxis.AxislineColor = OxyColors.White;
                        laxis.TicklineColor = OxyColors.White;
                        pm.Axes.Add(laxis);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis llaxis = new LogarithmicAxis();
                        llaxis.Key = xaxisString;
                        llaxis.Title = xAxisTitle;
                        llaxis.MajorGridlineColor = OxyColors.LightGray;
                        llaxis.MajorGridlineStyle = LineStyle.Dot;
                        llaxis.Position = AxisPosition.Bottom;
                        llaxis.AxislineColor = OxyColors.White;
                        llaxis.TicklineColor = OxyColors.White;
                        pm.Axes.Add(llaxis);
                        break;
                }
            }
            

            //now create the axes


            if (YAxis1 != YAxisOptions.None)
            {
                // No Position is set here, so this axis takes OxyPlot's default left position.
                string yAxis1Title = Model.Helpers.GetStringValue(YAxis1);
                if (YAxis1 == YAxisOptions.Expression)
                {
                    yAxis1Title = "Expression (" + YAxis1Expression + ")";
                }

                switch (YAxis1Type)
                {
                    case AxisType.Linear:
                    default:
                        LinearAxis ylaxis = new LinearAxis();
                        ylaxis.Key = yAxis1String;
                        ylaxis.Title = yAxis1Title;
                        ylaxis.MajorGridlineColor = OxyColors.LightGray;
                        ylaxis.MajorGridlineStyle = LineStyle.Dot;
                        ylaxis.AxislineColor = OxyColors.White;
                        ylaxis.TicklineColor = OxyColors.White;
                        pm.Axes.Add(ylaxis);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis lyaxis = new LogarithmicAxis();
                        lyaxis.Key = yAxis1String;
                        lyaxis.Title = yAxis1Title;
                        lyaxis.MajorGridlineColor = OxyColors.LightGray;
                        lyaxis.MajorGridlineStyle = LineStyle.Dot;
                        lyaxis.AxislineColor = OxyColors.White;
                        lyaxis.TicklineColor = OxyColors.White;
                        pm.Axes.Add(lyaxis);
                        break;
                }



            }

            // The second y axis is placed on the right. Unlike the first y axis, it sets no
            // gridline colour or style.
            if (YAxis2 != YAxisOptions.None)
            {
                string yAxis2Title = Model.Helpers.GetStringValue(YAxis2);
                if (YAxis2 == YAxisOptions.Expression)
                {
                    yAxis2Title = "Expression (" + YAxis2Expression + ")";
                }

                switch (YAxis2Type)
                {
                    case AxisType.Linear:
                    default:
                        LinearAxis y2laxis = new LinearAxis();
                        y2laxis.Key = yAxis2String;
                        y2laxis.Title = yAxis2Title;
                        y2laxis.AxislineColor = OxyColors.White;
                        y2laxis.TicklineColor = OxyColors.White;
                        y2laxis.Position = AxisPosition.Right;
                        pm.Axes.Add(y2laxis);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis ly2axis = new LogarithmicAxis();
                        ly2axis.Key = yAxis2String;
                        ly2axis.Title = yAxis2Title;
                        ly2axis.AxislineColor = OxyColors.White;
                        ly2axis.TicklineColor = OxyColors.White;
                        ly2axis.Position = AxisPosition.Right;
                        pm.Axes.Add(ly2axis);
                        break;
                }


            }


            pm.PlotAreaBorderColor = OxyColors.White;

            // Series are cleared even when nothing is re-added below, so an empty dataset list or
            // no y axis leaves a plot with axes only.
            pm.Series.Clear();

            if (DataSets.Count > 0)
            {
                // With both y axes set to None no series are built at all.
                if (YAxis1 != YAxisOptions.None || YAxis2 != YAxisOptions.None)
                {

                    foreach (DataViewModel dataSet in DataSets)
                    {

                        // plotNumber selects the Graph1 or Graph2 flags; any value other than 1 or
                        // 2 gives false for both, so no dataset is plotted.
                        bool primary;
                        //this picks the right graph...
                        switch (plotNumber)
                        {
                            case 1:
                                primary = dataSet.Graph1Primary;
                                break;
                            case 2:
                                primary = dataSet.Graph2Primary;
                                break;
                            default:
                                primary = false;
                                break;
                        }
                        bool secondary;
                        //this picks the right graph...
                        switch (plotNumber)
                        {
                            case 1:
                                secondary = dataSet.Graph1Secondary;
                                break;
                            case 2:
                                secondary = dataSet.Graph2Secondary;
                                break;
                            default:
                                secondary = false;
                                break;
                        }
                        if (YAxis1 != YAxisOptions.None)
                        {
                            if (primary)
                            {

                                // Primary series go on the left axis with StepGroup and
                                // RepeatGroup.
                                AddDataToGraph(XAxis, YAxis1, pm, dataSet.Points.Points, dataSet.Filename, xaxisString, yAxis1String, StepGroup, RepeatGroup, XAxisType, YAxis1Type, ref color_index, yAxis1Expression);

                            }
                        }
                        if (YAxis2 != YAxisOptions.None)
                        {
                            if (secondary)
                            {

                                // Secondary series go on the right axis with the second step and
                                // repeat groups. A dataset flagged both ways is added twice, once
                                // per axis.
                                AddDataToGraph(XAxis, YAxis2, pm, dataSet.Points.Points, dataSet.Filename, xaxisString, yAxis2String, StepGroup2, RepeatGroup2, XAxisType, YAxis2Type, ref color_index, yAxis2Expression);
                            }
                        }

                    } //for each dataset

                }
            }

        }

        /// <summary>
        /// Fills tavm1 from datasets flagged primary and tavm2 from those flagged secondary, using
        /// the same plotNumber rules as BuildGraph. Both tables get new empty collections first, so
        /// earlier rows are dropped. A dataset flagged both ways appears in both tables.
        /// </summary>
        public override void BuildTable(TableAxisViewModel tavm1,TableAxisViewModel tavm2,int plotNumber)
        {
            tavm1.DataSets = new ObservableCollection<TableData>();
            tavm2.DataSets = new ObservableCollection<TableData>();

      

            foreach (DataViewModel dataSet in DataSets)
            {

                bool primary;
                //this picks the right graph...
                switch (plotNumber)
                {
                    case 1:
                        primary = dataSet.Graph1Primary;
                        break;
                    case 2:
                        primary = dataSet.Graph2Primary;
                        break;
                    default:
                        primary = false;
                        break;
                }
                bool secondary;
                //this picks the right graph...
                switch (plotNumber)
                {
                    case 1:
                        secondary = dataSet.Graph1Secondary;
                        break;
                    case 2:
                        secondary = dataSet.Graph2Secondary;
                        break;
                    default:
                        secondary = false;
                        break;
                }



                if (YAxis1 != YAxisOptions.None)
                {
                    if (primary)
                    {

                        // The dataset's StartTime is passed along with its points so the table can
                        // be built against the recording's start.
                        AddDataToTable(XAxis, YAxis1, dataSet.Points.Points, dataSet.Filename, dataSet.Points.StartTime, tavm1, yAxis1Expression);
                    }
                }
                if (YAxis2 != YAxisOptions.None)
                {
                    if (secondary)
                    {


                        AddDataToTable(XAxis, YAxis2, dataSet.Points.Points, dataSet.Filename, dataSet.Points.StartTime, tavm2, yAxis2Expression);
                    }
                }

            }

            // Called once after the loop so the maximum index reflects every dataset added to each
            // table.
            tavm1.UpdateMaxIndex();
            tavm2.UpdateMaxIndex();
        }

        #endregion
    }

}
