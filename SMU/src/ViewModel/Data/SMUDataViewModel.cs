/*
 * Loads delimited measurement files into a collection of at most ten data sets, draws them on two
 * OxyPlot graphs and shows them as one table, both as an HTML page and as a WPF FlowDocument.
 * Changes to a data set's graph flags, or to either graph setup object, run the same chain:
 * MainGraphInitialize rebuilds that plot, BuildTable has the graph setup fill that graph's two
 * axis views, and BuildTableView renders the HTML page from all four axis views. The axis views
 * G1Y1, G1Y2, G2Y1 and G2Y2 are the shared state between the graph setups and both table builders,
 * and the order of the Tables collection fixes the column order. LoadFile parses files on a
 * background STA thread and hands the result to AddDataSet on the UI thread. Saving writes the
 * selected data set, and dialogs go through MainWindowViewModel.Instance.Dialogs.
 */
using MvvmHelper;
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Utility;
using static OxyPlot.ControllerExtensions;
using static SMU.Model.Helpers;

namespace SMU.ViewModel.Data
{
    public class SMUDataViewModel : ObservableObject
    {
        /// <summary>
        /// Each data set takes four adjacent columns, Step, Repeat, X and Y, in both the
        /// FlowDocument and the HTML table. Header spans are this value times the number of data
        /// sets, so three data sets on one graph give a span of 12.
        /// </summary>
        private const int DATA_COLUMNS_PER_DATASET = 4;
        /// <summary>
        /// Upper bound used by CanDataSetLoad. With 10 data sets loaded, the load command is
        /// disabled and LoadDataSetToolTip switches to the limit message.
        /// </summary>
        private const int MAX_DATASETS = 10;

        /// <summary>
        /// Holds the text of the last page built by BuildHTMLTable or BuildHTMLDefaultTable. It is
        /// exposed through Html and copied to a temp file for HtmlSource.
        /// </summary>
        string html = "";

        /// <summary>
        /// Backing value of TableLoading. It starts true, so the constructor's later assignment of
        /// true finds no change.
        /// </summary>
        bool tableLoading = true;
        /// <summary>
        /// Header cells get a border on all four sides and other cells only on top and bottom, as
        /// chosen in NewCell. These thickness and brush instances are shared by every cell and row
        /// the FlowDocument builder creates.
        /// </summary>
        Thickness tableCellCentreBorderThickness = new Thickness(1);
        Thickness tableCellNormalBorderThickness = new Thickness(0, 1, 0, 1);
        /// <summary>
        /// Same grey as the #494A52 border colour in the HTML stylesheet, so both table forms use
        /// one border colour.
        /// </summary>
        SolidColorBrush tableCellBorderBrush = new SolidColorBrush(Color.FromRgb(73, 74, 82));
        Thickness tableCellPadding = new Thickness(0);
        /// <summary>
        /// Row colours for NewRow: grey for even row indexes and black for odd ones, with white
        /// text on both. The grey matches the #333333 used for HTML odd rows.
        /// </summary>
        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        SolidColorBrush whiteBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        SolidColorBrush blackBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        /// <summary>
        /// The order of construction matters. The plot models exist before the graph setups that
        /// build into them. The four axis views exist before the table view models and BuildTable
        /// that fill them. Tables is filled before BuildTableView, which iterates it.
        /// </summary>
        public SMUDataViewModel()
        {
            dataSets = new ObservableCollection<DataViewModel>();
            dataSets = new ObservableCollection<DataViewModel>();
            // Subscribed while the collection is still empty, so every data set added later gets
            // DataSetPropertyChanged attached by the handler.
            DataSets.CollectionChanged += DataSets_CollectionChanged;

            VmPlotModel1 = new PlotModel { Title = "Graph 1" };
            VmPlotModel1.TextColor = OxyColors.White;
            VmPlotModel2 = new PlotModel { Title = "Graph 2" };
            VmPlotModel2.TextColor = OxyColors.White;

            // Each graph setup receives the shared DataSets collection and its graph number. Its
            // PropertyChanged event then rebuilds only that graph and its table, plus the HTML
            // page.
            GraphSetupViewModel1 = new GraphSetupViewModel(DataSets, 1);
            GraphSetupViewModel1.PropertyChanged += GraphSetupViewModel1_PropertyChanged;

            GraphSetupViewModel2 = new GraphSetupViewModel(DataSets, 2);
            GraphSetupViewModel2.PropertyChanged += GraphSetupViewModel2_PropertyChanged;

            // Needs only the plot models and graph setups created above. DataSets is still empty
            // at this point.
            MainGraphInitialize(1);
            MainGraphInitialize(2);
            // Two axis views per graph. Their Name values become the Y1 and Y2 header cells in
            // both table forms.
            G1Y1 = new TableAxisViewModel();
            G1Y2 = new TableAxisViewModel();
            G2Y1 = new TableAxisViewModel();
            G2Y2 = new TableAxisViewModel();
            G1Y1.Name = "Y1";
            G1Y2.Name = "Y2";
            G2Y1.Name = "Y1";
            G2Y2.Name = "Y2";

            // The handler is attached before the two entries are added, so each Add already raises
            // a TableViewModels change.
            TableViewModels = new ObservableCollection<TableViewModel>();
            TableViewModels.CollectionChanged += TableViewModels_CollectionChanged;
            // Each table view model pairs a graph title with that graph's two axis views.
            t1 = new TableViewModel("Graph 1", G1Y1, G1Y2);
            t2 = new TableViewModel("Graph 2", G2Y1, G2Y2);
            TableViewModels.Add(t1);
            TableViewModels.Add(t2);

            // The order here is the left-to-right column order in both table builders: graph 1 Y1,
            // graph 1 Y2, graph 2 Y1, graph 2 Y2.
            Tables = new ObservableCollection<TableAxisViewModel>();
            Tables.Add(G1Y1);
            Tables.Add(G1Y2);
            Tables.Add(G2Y1);
            Tables.Add(G2Y2);

            TableLoading = true;
            // Fills the axis views from the graph setups, then renders the page. With no data
            // sets, BuildHTMLTable falls back to the placeholder page.
            BuildTable(1);
            BuildTable(2);
            BuildTableView();

            // Each plot has its own controller, and a touch-down on either plot pans and zooms
            // through OxyPlot's PanZoomByTouch.
            Controller1 = new PlotController();
            Controller1.BindTouchDown(PlotCommands.PanZoomByTouch);

            Controller2 = new PlotController();
            Controller2.BindTouchDown(PlotCommands.PanZoomByTouch);
        }

        /// <summary>
        /// Any add or remove is announced as a change of the whole TableViewModels property, so
        /// bindings and TableHeight readers re-read it.
        /// </summary>
        private void TableViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TableViewModels));
        }

        /// <summary>
        /// Keeps DataSetPropertyChanged attached to data sets as they enter and leave the
        /// collection. Items in OldItems are unsubscribed and items in NewItems are subscribed, and
        /// a replace by index reports both.
        /// </summary>
        private void DataSets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // if data set(s) removed
            if (e.OldItems != null)
            {
                // remove property change
                foreach (DataViewModel dvm in e.OldItems)
                {
                    dvm.PropertyChanged -= DataSetPropertyChanged;
                }
            }
            // if data set(s) added
            if (e.NewItems != null)
            {
                // add property change
                foreach (DataViewModel dvm in e.NewItems)
                {
                    dvm.PropertyChanged += DataSetPropertyChanged;
                }
            }
            // Only the collection property is announced here. No graph or table rebuild is started
            // by this handler.
            RaisePropertyChanged(nameof(DataSets));
        }



        /// <summary>
        /// Data has been added, removed or changed.
        /// Update Graph and table.
        /// </summary>
        public void DataSetPropertyChanged(object sender, EventArgs e)
        {
            // Exact type test. Any other EventArgs type, including a subclass of
            // PropertyChangedEventArgs, takes the else branch and rebuilds everything. A
            // PropertyChangedEventArgs naming any property other than the four graph flags changes
            // nothing.
            if (e.GetType() == typeof(System.ComponentModel.PropertyChangedEventArgs))
            {
                System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs = (System.ComponentModel.PropertyChangedEventArgs)e;
                // Only changes to the graph 1 flags rebuild plot 1 and its axis views. The HTML
                // page is still regenerated as a whole, because it holds both graphs' columns.
                if (propertyChangedEventArgs.PropertyName == nameof(DataViewModel.Graph1Primary) ||
                    propertyChangedEventArgs.PropertyName == nameof(DataViewModel.Graph1Secondary))
                {
                    TableLoading = true;
                    MainGraphInitialize(1);
                    BuildTable(1);
                    BuildTableView();
                }
                // Same sequence for graph 2. A single property name can match only one of the two
                // tests, so at most one graph is rebuilt per event.
                if (propertyChangedEventArgs.PropertyName == nameof(DataViewModel.Graph2Primary) ||
                    propertyChangedEventArgs.PropertyName == nameof(DataViewModel.Graph2Secondary))
                {
                    TableLoading = true;
                    MainGraphInitialize(2);
                    BuildTable(2);
                    BuildTableView();
                }
            }
            else
            {
                // if datatset has been loaded / removed nothing much we can tell by the propertyChangedEventArg
                // assume same response
                TableLoading = true;
                // Both plots and both sets of axis views are rebuilt before the single page
                // render, because the page reads all four axis views.
                MainGraphInitialize(1);
                MainGraphInitialize(2);
                BuildTable(1);
                BuildTable(2);
                BuildTableView();
            }
        }

        /// <summary>
        /// graph data has changed.
        /// Update Graph and table. 
        /// </summary>
        private void GraphSetupViewModel1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on graph setup 1 runs the same three steps in this order. The
            // page must come last, since it reads the axis views that BuildTable fills.
            TableLoading = true;
            MainGraphInitialize(1);
            BuildTable(1);
            BuildTableView();
        }
        /// <summary>
        /// graph data has changed.
        /// Update Graph and table. 
        /// </summary>
        private void GraphSetupViewModel2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Mirror of the graph 1 handler, acting on plot 2 and the graph 2 axis views only.
            TableLoading = true;
            MainGraphInitialize(2);
            BuildTable(2);
            BuildTableView();
        }

        /// <summary>
        /// Each read of a command property returns a new RelayCommand; a RaiseCanExecuteChanged
        /// call reaches the one the view holds through the CommandManager.
        /// </summary>
        public RelayCommand ResetZoom1
        {
            get
            {
                return new RelayCommand(p =>
                {
                    ResetZoomExecute1();

                }, p =>
                {
                    return CanResetZoom1();
                });
            }
        }
        public RelayCommand PrintGraph1
        {
            get
            {
                return new RelayCommand(p =>
                {
                    PrintGraphExecute1();

                }, p =>
                {
                    return CanPrintGraph1();
                });
            }
        }
        public RelayCommand SaveGraphAs1
        {
            get
            {
                return new RelayCommand(p =>
                {
                    SaveGraphAsExecute1();

                }, p =>
                {
                    return CanSaveGraphAs1();
                });
            }
        }
        public RelayCommand GraphTitle1
        {
            get
            {
                return new RelayCommand(p =>
                {
                    GraphTitleExecute1();

                }, p =>
                {
                    return CanGraphTitle1();
                });
            }
        }



        /// <summary>
        /// Graph 2 commands, identical to the graph 1 set except that they act on VmPlotModel2.
        /// </summary>
        public RelayCommand ResetZoom2
        {
            get
            {
                return new RelayCommand(p =>
                {
                    ResetZoomExecute2();

                }, p =>
                {
                    return CanResetZoom2();
                });
            }
        }
        public RelayCommand PrintGraph2
        {
            get
            {
                return new RelayCommand(p =>
                {
                    PrintGraphExecute2();

                }, p =>
                {
                    return CanPrintGraph2();
                });
            }
        }
        public RelayCommand SaveGraphAs2
        {
            get
            {
                return new RelayCommand(p =>
                {
                    SaveGraphAsExecute2();

                }, p =>
                {
                    return CanSaveGraphAs2();
                });
            }
        }
        public RelayCommand GraphTitle2
        {
            get
            {
                return new RelayCommand(p =>
                {
                    GraphTitleExecute2();

                }, p =>
                {
                    return CanGraphTitle2();
                });
            }
        }




        /// <summary>
        /// Data set commands follow the same pattern. Their can-execute checks depend on
        /// SelectedDataSet or the DataSets count, which is why code changing those calls
        /// RaiseCanExecuteChanged or re-announces the tooltip.
        /// </summary>
        public RelayCommand DataSetLoad
        {
            get
            {
                return new RelayCommand(p =>
                {
                    DataSetLoadExecute();

                }, p =>
                {
                    return CanDataSetLoad();
                });
            }
        }

        public RelayCommand DataSetSave
        {
            get
            {
                return new RelayCommand(p =>
                {
                    DataSetSaveExecute();

                }, p =>
                {
                    return CanDataSetSave();
                });
            }
        }

        public RelayCommand DataSetRemove
        {
            get
            {
                return new RelayCommand(p =>
                {
                    DataSetRemoveExecute();

                }, p =>
                {
                    return CanDataSetRemove();
                });
            }
        }

        public RelayCommand DataSetRename
        {
            get
            {
                return new RelayCommand(p =>
                {
                    DataSetRenameExecute();

                }, p =>
                {
                    return CanDataSetRename();
                });
            }
        }

        public RelayCommand DataSetRemoveAll
        {
            get
            {
                return new RelayCommand(p =>
                {
                    DataSetRemoveAllExecute();

                }, p =>
                {
                    return CanDataSetRemoveAll();
                });
            }
        }

        /// <summary>
        /// Bound by the view. MainGraphInitialize rebuilds their content without replacing the
        /// objects, and KickThePlot and KickThePlot2 announce them again afterwards.
        /// </summary>
        public PlotModel VmPlotModel1 { get; private set; }
        public PlotModel VmPlotModel2 { get; private set; }
        /// <summary>
        /// Controllers with touch pan and zoom bound in the constructor, one per plot.
        /// </summary>
        public PlotController Controller1 { get; private set; }

        public PlotController Controller2 { get; private set; }

        GraphSetupViewModel graphSetupViewModel1;
        /// <summary>
        /// The setter only stores the value and notifies. The PropertyChanged handler that drives
        /// rebuilding is attached once, in the constructor.
        /// </summary>
        public GraphSetupViewModel GraphSetupViewModel1
        {
            get
            {
                return graphSetupViewModel1;
            }
            set
            {
                if (graphSetupViewModel1 != value)
                {
                    graphSetupViewModel1 = value;
                    RaisePropertyChanged(nameof(GraphSetupViewModel1));
                }
            }
        }

        GraphSetupViewModel graphSetupViewModel2;
        public GraphSetupViewModel GraphSetupViewModel2
        {
            get
            {
                return graphSetupViewModel2;
            }
            set
            {
                if (graphSetupViewModel2 != value)
                {
                    graphSetupViewModel2 = value;
                    RaisePropertyChanged(nameof(GraphSetupViewModel2));
                }
            }
        }

        bool graph1Visible = true;
        /// <summary>
        /// The setter notifies on every assignment, even an unchanged one. It also announces
        /// Graph1MinHeight and GraphGridSplitterVisible, which are derived from it.
        /// </summary>
        public bool Graph1Visible
        {
            get { return graph1Visible; }
            set
            {
                graph1Visible = value;
                RaisePropertyChanged(nameof(Graph1Visible));
                RaisePropertyChanged(nameof(Graph1MinHeight));
                RaisePropertyChanged(nameof(GraphGridSplitterVisible));
            }
        }
        bool graph2Visible = true;
        public bool Graph2Visible
        {
            get { return graph2Visible; }
            set
            {
                graph2Visible = value;
                RaisePropertyChanged(nameof(Graph2Visible));
                RaisePropertyChanged(nameof(Graph2MinHeight));
                RaisePropertyChanged(nameof(GraphGridSplitterVisible));
            }
        }
        /// <summary>
        /// True only when both graphs are shown. Hiding either one also hides the splitter.
        /// </summary>
        public bool GraphGridSplitterVisible
        {
            get { return Graph1Visible && Graph2Visible; }
        }
        /// <summary>
        /// 90 while the graph is visible and 0 while it is hidden. Recomputed on each read.
        /// </summary>
        public int Graph1MinHeight { get { if (Graph1Visible) return 90; return 0; } }
        public int Graph2MinHeight { get { if (Graph2Visible) return 90; return 0; } }


        /// <summary>
        /// A change to true blocks the calling thread for 100 ms before the value is stored and
        /// announced. A change to false stores and notifies without the pause. Assigning the
        /// current value does nothing.
        /// </summary>
        public bool TableLoading
        {
            get
            {
                return tableLoading;
            }
            set
            {
                if (tableLoading != value)
                {
                    if (value) Thread.Sleep(100);
                    tableLoading = value;
                    RaisePropertyChanged(nameof(TableLoading));
                }
            }
        }


        /// <summary>
        /// Read-only. BuildHTMLTable refreshes the backing field and raises this property
        /// afterwards.
        /// </summary>
        public string Html
        {
            get { return html; }
        }

        Uri htmlSource;
        /// <summary>
        /// File URI of the temp copy of the latest page. It is set only by SetSourceUri, which also
        /// raises the change.
        /// </summary>
        public Uri HtmlSource
        {
            get { return htmlSource; }
        }


        /// <summary>
        /// Largest Indexes.MaxIndex read through T1 and T2 of every table view model, plus 100. For
        /// example, 250 and 40 give 350, and with no data the result is 100. It is recomputed on
        /// each read, and BuildTable announces it.
        /// </summary>
        public int TableHeight
        {
            get
            {
                int max = 0;
                foreach (TableViewModel tvm in TableViewModels)
                {
                    if (tvm.T1.Indexes.MaxIndex > max)
                        max = tvm.T1.Indexes.MaxIndex;
                    if (tvm.T2.Indexes.MaxIndex > max)
                        max = tvm.T2.Indexes.MaxIndex;
                }
                max = max + 100; // add some height (table header, scrollbars)
                return max;
            }
        }


        TableViewModel t1;
        public TableViewModel T1
        {
            get
            {
                return t1;
            }
            set
            {
                if (t1 != value)
                {
                    t1 = value;
                    RaisePropertyChanged(nameof(T1));
                }
            }
        }
        TableViewModel t2;
        public TableViewModel T2
        {
            get
            {
                return t2;
            }
            set
            {
                if (t2 != value)
                {
                    t2 = value;
                    RaisePropertyChanged(nameof(T2));
                }
            }
        }
        /// <summary>
        /// Axis view for graph 1 Y1. BuildTable(1) fills it, and both table builders read it,
        /// directly for counts and through Tables for columns.
        /// </summary>
        TableAxisViewModel g1Y1;
        public TableAxisViewModel G1Y1
        {
            get
            {
                return g1Y1;
            }
            set
            {
                if (g1Y1 != value)
                {
                    g1Y1 = value;
                    RaisePropertyChanged(nameof(G1Y1));
                }
            }
        }

        /// <summary>
        /// Axis view for graph 1 Y2, filled together with G1Y1 by BuildTable(1).
        /// </summary>
        TableAxisViewModel g1Y2;
        public TableAxisViewModel G1Y2
        {
            get
            {
                return g1Y2;
            }
            set
            {
                if (g1Y2 != value)
                {
                    g1Y2 = value;
                    RaisePropertyChanged(nameof(G1Y2));
                }
            }
        }

        /// <summary>
        /// Axis view for graph 2 Y1, filled by BuildTable(2).
        /// </summary>
        TableAxisViewModel g2Y1;
        public TableAxisViewModel G2Y1
        {
            get
            {
                return g2Y1;
            }
            set
            {
                if (g2Y1 != value)
                {
                    g2Y1 = value;
                    RaisePropertyChanged(nameof(G2Y1));
                }
            }
        }

        /// <summary>
        /// Axis view for graph 2 Y2, filled together with G2Y1 by BuildTable(2).
        /// </summary>
        TableAxisViewModel g2Y2;
        public TableAxisViewModel G2Y2
        {
            get
            {
                return g2Y2;
            }
            set
            {
                if (g2Y2 != value)
                {
                    g2Y2 = value;
                    RaisePropertyChanged(nameof(G2Y2));
                }
            }
        }

        /// <summary>
        /// The table builders iterate this collection, so its order sets the column order, and each
        /// entry's UpdateMaxIndex sets the number of data rows.
        /// </summary>
        ObservableCollection<TableAxisViewModel> tables;
        public ObservableCollection<TableAxisViewModel> Tables
        {
            get
            {
                return tables;
            }
            set
            {
                if (tables != value)
                {
                    tables = value;
                    RaisePropertyChanged(nameof(Tables));
                }
            }
        }

        ObservableCollection<TableViewModel> tableViewModels;
        public ObservableCollection<TableViewModel> TableViewModels
        {
            get
            {
                return tableViewModels;
            }
            set
            {
                if (tableViewModels != value)
                {
                    tableViewModels = value;
                    RaisePropertyChanged(nameof(TableViewModels));
                }
            }
        }

        FlowDocument tableView;
        /// <summary>
        /// The setter notifies on every assignment. BuildFlowDocument replaces the document as a
        /// whole rather than editing the old one.
        /// </summary>
        public FlowDocument TableView
        {
            get
            {
                return tableView;
            }
            set
            {
                tableView = value;
                RaisePropertyChanged(nameof(TableView));
            }
        }


        /// <summary>
        /// There is no setter, so the collection instance and its CollectionChanged subscription
        /// stay for the object's lifetime.
        /// </summary>
        ObservableCollection<DataViewModel> dataSets;
        public ObservableCollection<DataViewModel> DataSets
        {
            get { return dataSets; }
        }

        DataViewModel selectedDataSet;
        /// <summary>
        /// DataSetRemove.RaiseCanExecuteChanged runs on every assignment, whether or not the
        /// selection changed.
        /// </summary>
        public DataViewModel SelectedDataSet
        {
            get
            {
                return selectedDataSet;
            }
            set
            {
                if (selectedDataSet != value)
                {
                    selectedDataSet = value;
                    RaisePropertyChanged(nameof(SelectedDataSet));
                }
                DataSetRemove.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The text follows CanDataSetLoad. The add and remove paths raise this property
        /// themselves, because nothing links it to DataSets changes.
        /// </summary>
        public string LoadDataSetToolTip
        {
            get
            {
                if (CanDataSetLoad())
                    return $"Load a dataset from a file.";
                return ($"Reached maximum datasets (Max {MAX_DATASETS}).\r\nYou must remove an existing dataset before you can load another one.");
            }
        }


        #region Graphing
        /// <summary>
        /// The graph commands are always enabled: every graph can-execute check returns true.
        /// </summary>
        private bool CanResetZoom1()
        {
            return true;
        }
        /// <summary>
        /// Resets every axis of plot 1 to its default range, then invalidates and re-announces the
        /// plot so the view redraws.
        /// </summary>
        private void ResetZoomExecute1()
        {
            resetZoomExecute(VmPlotModel1);
            KickThePlot();
        }

        private bool CanResetZoom2()
        {
            return true;
        }
        /// <summary>
        /// Same as the graph 1 reset, refreshing plot 2 instead.
        /// </summary>
        private void ResetZoomExecute2()
        {
            resetZoomExecute(VmPlotModel2);
            KickThePlot2();
        }

        private void resetZoomExecute(PlotModel pPlotModel)
        {
            pPlotModel.ResetAllAxes();
        }

        private bool CanPrintGraph1()
        {
            return true;
        }
        private void PrintGraphExecute1()
        {
            printGraphCommonExecute(VmPlotModel1);
        }

        private bool CanPrintGraph2()
        {
            return true;
        }
        private void PrintGraphExecute2()
        {
            printGraphCommonExecute(VmPlotModel2);
        }

        /// <summary>
        /// Printing and saving are handed to ViewModelHelpers with the chosen plot model. Graph 1
        /// and graph 2 differ only in the model passed.
        /// </summary>
        private void printGraphCommonExecute(PlotModel pPlotModel)
        {
            ViewModelHelpers.printGraphCommonExecute(pPlotModel);
        }


        private bool CanSaveGraphAs1()
        {
            return true;
        }
        private void SaveGraphAsExecute1()
        {
            saveGraphAsCommonExecute(VmPlotModel1);
        }

        private bool CanSaveGraphAs2()
        {
            return true;
        }
        private void SaveGraphAsExecute2()
        {
            saveGraphAsCommonExecute(VmPlotModel2);
        }

        private void saveGraphAsCommonExecute(PlotModel pPlotModel)
        {
            ViewModelHelpers.saveGraphAsCommonExecute(pPlotModel);
        }

        private bool CanGraphTitle1()
        {
            return true;
        }
        private void GraphTitleExecute1()
        {
            graphTitleCommonExecute(VmPlotModel1);
        }

        private bool CanGraphTitle2()
        {
            return true;
        }
        private void GraphTitleExecute2()
        {
            graphTitleCommonExecute(VmPlotModel2);
        }

        /// <summary>
        /// Opens a title dialog seeded with the current title. Apply stores the new title on the
        /// chosen model, refreshes both plots and closes the dialog. Close just closes, leaving the
        /// title unchanged.
        /// </summary>
        private void graphTitleCommonExecute(PlotModel pPlotModel)
        {
            try
            {
                new TitleSettingViewModel
                {
                    NewTitle = pPlotModel.Title,
                    OnApply = (sender) =>
                    {
                        // The title is set on the model captured for this dialog, so a dialog
                        // opened for graph 2 changes only graph 2.
                        pPlotModel.Title = sender.NewTitle;
                        KickAllPlots();
                        sender.Close();
                    },
                    OnCloseRequest = (sender) =>
                    {
                        sender.Close();
                    }
                }.Show(MainWindowViewModel.Instance.Dialogs);
            }
            catch (Exception e)
            {
                // A failure while building or showing the dialog is logged to DebugQueue as a GUI
                // error and then shown in a warning box.
                DebugQueue.Instance.Add
                    (DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.GUI,
                    "SetTitle", "SetTitle failed : " + e.Message);
                _ = new MessageBoxViewModel("Error setting graph title:\n" + e.Message, "Failed to set title")
                {
                    Buttons = (MessageBoxButton.OK),
                    Image = MessageBoxImage.Warning
                }.Show(MainWindowViewModel.Instance.Dialogs);
            }
        }
        /// <summary>
        /// Maps plot number 1 or 2 to its graph setup and plot model. Any other number returns
        /// before anything is built. The model object is kept, so the view's binding stays on it.
        /// </summary>
        private void MainGraphInitialize(int plotNumber)
        {
            GraphSetupViewModel gs;
            PlotModel model;
            switch (plotNumber)
            {
                case 1:
                    gs = GraphSetupViewModel1;
                    model = VmPlotModel1;
                    break;
                case 2:
                    gs = GraphSetupViewModel2;
                    model = VmPlotModel2;
                    break;
                default:
                    return;
            }
            // The graph setup rebuilds the chosen model from its own settings and the shared data
            // sets. The plot is then invalidated so the new content is drawn.
            gs.BuildGraph(model);
            switch (plotNumber)
            {
                case 1:
                    KickThePlot();
                    break;
                case 2:
                    KickThePlot2();
                    break;
                default:
                    KickAllPlots();
                    break;
            }
        }

        /// <summary>
        /// Refreshes both plots. A title change uses this because it does not track which graph it
        /// came from.
        /// </summary>
        private void KickAllPlots()
        {
            KickThePlot();
            KickThePlot2();
        }

        /// <summary>
        /// InvalidatePlot(true) makes OxyPlot update data from its series before redrawing. The
        /// property change makes bindings re-read VmPlotModel1.
        /// </summary>
        private void KickThePlot()
        {
            VmPlotModel1.InvalidatePlot(true);
            RaisePropertyChanged(nameof(VmPlotModel1));
        }

        private void KickThePlot2()
        {
            VmPlotModel2.InvalidatePlot(true);
            RaisePropertyChanged(nameof(VmPlotModel2));
        }

        /// <summary>
        /// The toggles go through the visibility setters, so min heights and the splitter are
        /// re-announced too.
        /// </summary>
        public void Graph1VisibityToggle()
        {
            Graph1Visible = !Graph1Visible;
        }
        public void Graph2VisibityToggle()
        {
            Graph2Visible = !Graph2Visible;
        }

        #endregion
        #region Table

        /// <summary>
        /// The displayed table is the HTML page. BuildFlowDocument builds the same columns as a WPF
        /// FlowDocument from the same axis views.
        /// </summary>
        private void BuildTableView()
        {
            BuildHTMLTable();
        }

        struct HTMLTableRowBuilderContext
        {
            public int RowIndex { get; set; }
            public ObservableCollection<SMU.Model.Data.TableData> DataSets { get; set; }
            public int position { get; set; }
        }


        /// <summary>
        /// Counts data sets per graph and builds a new FlowDocument under a wait cursor. The row
        /// count is the largest value returned by any axis view's UpdateMaxIndex, so axis views
        /// reporting 12, 30, 0 and 5 give 30 data rows.
        /// </summary>
        private void BuildFlowDocument()
        {
            int count1 = G1Y1.DataSets.Count + G1Y2.DataSets.Count;
            int count2 = G2Y1.DataSets.Count + G2Y2.DataSets.Count;
            int maxIndex = 0;
            foreach (TableAxisViewModel item in tables)
            {
                // Every axis view recomputes its value here, even when the loop has already found
                // a larger one.
                int index = item.UpdateMaxIndex();
                if (index > maxIndex)
                    maxIndex = index;
            }

            // The wait cursor is set only around building the document and is cleared straight
            // after.
            Mouse.OverrideCursor = Cursors.Wait;
            TableView = GetNewFlowDocument();
            BuildTableFlowDocument(TableView, count1, count2, Tables, maxIndex);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Black background, a fallback font list and size 12, matching the look of the HTML page.
        /// </summary>
        private FlowDocument GetNewFlowDocument()
        {
            return new FlowDocument()
            {
                Background = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                FontFamily = new FontFamily("Segoe UI,Arial,Helvetica"),
                FontSize = 12
            };
        }

        /// <summary>
        /// Fills the given document with one table and returns the same document. There are four
        /// header rows: graph titles, axis names, data set names, and column titles. These are
        /// followed by maxIndex data rows.
        /// </summary>
        private FlowDocument BuildTableFlowDocument(FlowDocument fd, int count1, int count2, ObservableCollection<TableAxisViewModel> tables, int maxIndex)
        {
            // With no data set on any axis the document is returned empty.
            if (count1 == 0 && count2 == 0)
                return fd;

            Table table = new Table();
            table.BorderBrush = new SolidColorBrush(Color.FromRgb(73, 74, 82));
            table.BorderThickness = new Thickness(1);
            table.Padding = new Thickness(0);
            table.CellSpacing = 0;
            fd.Blocks.Add(table);

            TableRowGroup trh = new TableRowGroup();
            table.RowGroups.Add(trh);
            TableRow th1 = NewRow();
            trh.Rows.Add(th1);
            TableCell tc;
            // Index spans the four header rows, so each later header row starts one column to the
            // right.
            tc = NewCell("Index", true, 4, 1);
            th1.Cells.Add(tc);
            // A graph heading spans four columns per data set on that graph. A graph with no data
            // sets gets no heading cell.
            if (count1 > 0)
            {
                tc = NewCell("Graph 1", true, 1, 1);
                tc.ColumnSpan = count1 * DATA_COLUMNS_PER_DATASET;
                th1.Cells.Add(tc);
            }
            if (count2 > 0)
            {
                tc = NewCell("Graph 2", true, 1, 1);
                tc.ColumnSpan = count2 * DATA_COLUMNS_PER_DATASET;
                th1.Cells.Add(tc);
            }
            // th1 is reused for the second header row, which receives one cell per axis that has
            // graph data.
            th1 = NewRow();
            trh.Rows.Add(th1);

            TableRow th2 = NewRow();
            TableRow th3 = NewRow();
            foreach (TableAxisViewModel tavm in tables)
            {
                if (tavm.HasGraphData())
                {
                    // An axis cell spans all columns of its data sets. For example, two data sets
                    // give a span of 8.
                    tc = NewCell(tavm.Name, true, 1, DATA_COLUMNS_PER_DATASET * tavm.DataSets.Count);
                    th1.Cells.Add(tc);
                    foreach (var item in tavm.DataSets)
                    {
                        th2.Cells.Add(NewCell(item.Name, true, 1, DATA_COLUMNS_PER_DATASET));
                        th3.Cells.Add(NewCell("Step", true));
                        th3.Cells.Add(NewCell("Repeat", true));
                        th3.Cells.Add(NewCell(item.XAxisName, true));
                        th3.Cells.Add(NewCell(item.YAxisName, true));
                    }
                }
            }

            if (th2 != null)
                trh.Rows.Add(th2);
            if (th3 != null)
                trh.Rows.Add(th3);

            // One row per index, numbered from 1. NewRow(i) gives grey for even i, so the first
            // data row is grey and the rows alternate after it.
            for (int i = 0; i < maxIndex; i++)
            {
                th1 = NewRow(i);
                trh.Rows.Add(th1);
                tc = NewCell($"{i + 1}", false);
                th1.Cells.Add(tc);
                foreach (TableAxisViewModel tavm in tables)
                {
                    foreach (var item in tavm.DataSets)
                    {
                        // A data set shorter than the current index gets one blank cell spanning
                        // its four columns, which keeps later data sets aligned. For example, at i
                        // = 20 a 15-row data set yields a single empty cell.
                        if (i < item.Rows.Count)
                        {
                            tc = NewCell($"{item.Rows[i].Step}", false);
                            th1.Cells.Add(tc);
                            tc = NewCell($"{item.Rows[i].Repeat}", false);
                            th1.Cells.Add(tc);
                            // A null X or Y is shown as empty text.
                            tc = NewCell(item.Rows[i].X ?? "", false);
                            th1.Cells.Add(tc);
                            tc = NewCell(item.Rows[i].Y ?? "", false);
                            th1.Cells.Add(tc);
                        }
                        else
                        {
                            tc = NewCell("");
                            tc.ColumnSpan = DATA_COLUMNS_PER_DATASET;
                            th1.Cells.Add(tc);
                        }
                    }
                }
            }

            return fd;
        }

        /// <summary>
        /// Wraps the text in a Run inside a Paragraph. Header cells are centred and bordered on all
        /// sides; other cells keep only top and bottom borders.
        /// </summary>
        private TableCell NewCell(string text, bool centre = false, int rowSpan = 1, int colSpan = 1)
        {
            TableCell tc = new TableCell(new Paragraph(new Run(text)));
            if (centre)
            {
                tc.TextAlignment = TextAlignment.Center;
                tc.BorderThickness = tableCellCentreBorderThickness;
            }
            else
            {
                tc.BorderThickness = tableCellNormalBorderThickness;
            }

            // Spans of 1 or less are not set, which leaves the TableCell defaults in place.
            if (rowSpan > 1)
                tc.RowSpan = rowSpan;
            if (colSpan > 1)
                tc.ColumnSpan = colSpan;

            tc.BorderBrush = tableCellBorderBrush;
            tc.Padding = tableCellPadding;

            return tc;
        }

        /// <summary>
        /// The parameterless form passes 1, so every header row gets the black background.
        /// </summary>
        private TableRow NewRow()
        {
            return NewRow(1);
        }
        /// <summary>
        /// Even indexes get grey, odd indexes black. Text is white either way.
        /// </summary>
        private TableRow NewRow(int rowIndex)
        {
            TableRow tr = new TableRow();
            if (rowIndex % 2 == 0)
            {
                tr.Background = grayBrush;
                tr.Foreground = whiteBrush;
            }
            else
            {
                tr.Background = blackBrush;
                tr.Foreground = whiteBrush;
            }

            return tr;
        }

        /// <summary>
        /// Writes the HTML to a new, randomly named .html file in the temp folder, registers it
        /// with TemporaryFiles, and points HtmlSource at it. Each call creates a new file and a new
        /// URI.
        /// </summary>
        private void SetSourceUri(string html)
        {
            string file = Path.Combine(Path.GetTempPath(),
                Path.GetRandomFileName()) + ".html";
            TemporaryFiles.AddToUsedFilesList(file);

            // File.Create creates the file or overwrites it, and the stream is closed before the
            // URI is published.
            FileStream fileStream = File.Create(file);
            // UTF-8 with its byte-order mark, so the viewer reads µ, Ω or a culture's minus sign
            // as written.
            fileStream.Write(System.Text.Encoding.UTF8.GetPreamble());
            fileStream.Write(System.Text.Encoding.UTF8.GetBytes(html));
            fileStream.Close();

            // An absolute path given to Uri becomes a file URI.
            htmlSource = new Uri(file);
            RaisePropertyChanged(nameof(HtmlSource));
        }

        /// <summary>
        /// Placeholder page used when no graph has data. It has the table stylesheet and a body
        /// holding only a non-breaking space. The text is stored in html and published through
        /// SetSourceUri.
        /// </summary>
        private void BuildHTMLDefaultTable()
        {
            html =
           "<html>\r\n" +
           "<head><style>\r\n" +
           "body {background-color: #333333;" +
           "padding: 0px; margin: 0px; font-size:14px; font-family:Segoe UI,Arial,Helvetica;}\r\n" +
           ".heading1 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
           ".heading2 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
           ".heading3 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
           "table {background-color: #000000;}\r\n" +
           ".oddrow {background-color: #333333;}\r\n" +
           ".oddrow td {color: #ffffff;}\r\n" +
           "td {vertical-align: centre; color: #ffffff; white-space: nowrap; font-size:12px; padding: 1px 2px;" +
           " border-style: none solid; border-color: #494A52; border-width: 0px 1px 0px 1px;" +
           " border-collapse: collapse;}\r\n" +
           "table {border: 1px solid #494A52; border-collapse: collapse;padding: 0px; margin: 0px;}\r\n" +
           "</style></head><body><body>&nbsp;</body></html>";

            SetSourceUri(html);
        }

        /// <summary>
        /// Streams the page into a TemporaryFile, reads it back into html, and publishes it through
        /// SetSourceUri. The first row holds Index and the graph headings; the next holds one cell
        /// per axis; then come data set names and Step/Repeat/X/Y titles; data rows follow.
        /// </summary>
        private void BuildHTMLTable()
        {
            using (TemporaryFile tmp = new TemporaryFile())
            {
                // File.AppendText gives a StreamWriter that appends UTF-8 text to the temporary
                // file.
                var stream = File.AppendText(tmp.FilePath);
                stream.Write(
                    "<html>\r\n" +
                    "<head><style>\r\n" +
                    "body {background-color: #333333;" +
                    "padding: 0px; margin: 0px; font-size:14px; font-family:Segoe UI,Arial,Helvetica;}\r\n" +
                    ".heading1 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
                    ".heading2 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
                    ".heading3 td {color: #ffffff; text-align: center; padding: 0px 4px; margin: 0px; font-size:14px; background-color: #000000; vertical-align: bottom;}\r\n" +
                    "table {background-color: #000000;}\r\n" +
                    ".oddrow {background-color: #333333;}\r\n" +
                    ".oddrow td {color: #ffffff;}\r\n" +
                    "td {vertical-align: centre; color: #ffffff; white-space: nowrap; font-size:12px; padding: 1px 2px;" +
                    " border-style: none solid; border-color: #494A52; border-width: 0px 1px 0px 1px;" +
                    " border-collapse: collapse;}\r\n" +
                    ".left {text-align:left;}\r\n" +
                    ".right {text-align:right;}\r\n" +
                    "table {border: 1px solid #494A52; border-collapse: collapse;padding: 0px; margin: 0px;}\r\n" +
                    "</style></head><body>" +
                    "<table>"
                );

                // These strings collect the third and fourth header rows while the second row is
                // written to the stream, because all three are filled in the same pass over
                // Tables.
                string dataSetHeaders = "<tr class='heading2'>";
                string axisHeaders = "<tr class='heading3'>";
                // Index spans four rows, one for each header row written below.
                stream.Write(
                    "<tr class='heading1'>" +
                    "<td rowspan='4'>Index</td>");

                // The graph 1 heading spans four columns per data set on its two axes. For
                // example, 2 on Y1 plus 1 on Y2 give a colspan of 12.
                int count1 = G1Y1.DataSets.Count + G1Y2.DataSets.Count;
                if (count1 > 0)
                {
                    stream.Write(string.Format("<td colspan='{0}'>Graph 1</td>", count1 * DATA_COLUMNS_PER_DATASET));
                }

                int count2 = G2Y1.DataSets.Count + G2Y2.DataSets.Count;
                if (count2 > 0)
                {
                    stream.Write(string.Format("<td colspan='{0}'>Graph 2</td>", count2 * DATA_COLUMNS_PER_DATASET));
                }
                // With no data sets on either graph, the partly written file is closed and the
                // placeholder page is built instead.
                if (count1 == 0 && count2 == 0)
                {
                    stream.Close();
                    BuildHTMLDefaultTable();
                    return;
                }

                stream.Write("</tr><tr class='heading2'>");

                // One pass writes the axis cells, collects both pending header rows, and takes the
                // largest row count returned by UpdateMaxIndex.
                int maxIndex = 0;
                foreach (TableAxisViewModel item in Tables)
                {
                    // The arguments go in crosswise to the parameter names. As a result, the
                    // caller's dataSetHeaders row receives data set names and axisHeaders receives
                    // the Step/Repeat/X/Y cells, which matches the write order below.
                    BuildHTMLTableHeaders(item, stream, ref axisHeaders, ref dataSetHeaders);

                    int index = item.UpdateMaxIndex();
                    if (index > maxIndex)
                        maxIndex = index;
                }
                // Closes the axis row before the two collected rows are appended in order.
                stream.Write("</tr>\r\n");
                stream.Write(dataSetHeaders + "</tr>\r\n");
                stream.Write(axisHeaders + "</tr>\r\n");
                // i starts at 0, so the first data row gets class oddrow with the #333333
                // background, and so does every second row after it. The first cell shows i + 1.
                for (int i = 0; i < maxIndex; i++)
                {
                    if (i % 2 == 0)
                        stream.Write("<tr class='oddrow'>");
                    else
                        stream.Write("<tr>");
                    stream.Write(string.Format("<td class='left'>{0}</td>", i + 1));
                    foreach (TableAxisViewModel item in Tables)
                    {
                        BuildHTMLTableDataRow(item, stream, i);
                    }
                    stream.Write("</tr>\r\n");
                }
                stream.Write("</table></body></html>\r\n");
                stream.Close();

                // The whole file is read back, so html holds exactly the text that was written.
                StreamReader streamReader = File.OpenText(tmp.FilePath);
                html = streamReader.ReadToEnd();
                streamReader.Close();

                // The text is written a second time to a separate temp file, whose URI becomes
                // HtmlSource.
                SetSourceUri(html);
            }


            RaisePropertyChanged(nameof(Html));
        }

        /// <summary>
        /// Axes without graph data add no header cells. For each data set of an axis with data, one
        /// name cell spanning four columns and four column-title cells are appended.
        /// </summary>
        private void BuildHTMLTableHeaders(TableAxisViewModel tavm, StreamWriter streamWriter, ref string dataSetHeaders, ref string axisHeaders)
        {
            if (tavm.HasGraphData())
            {
                streamWriter.Write(string.Format("<td colspan='{0}'>{1}</td>", 4 * tavm.DataSets.Count, tavm.Name));
                foreach (var item in tavm.DataSets)
                {
                    axisHeaders += string.Format("<td colspan='{0}'>{1}</td>", DATA_COLUMNS_PER_DATASET, item.Name);
                    dataSetHeaders += string.Format("<td>Step</td><td>Repeat</td><td>{0}</td><td>{1}</td>", item.XAxisName, item.YAxisName);
                }
            }
        }

        /// <summary>
        /// Writes four cells per data set for the given row: Step and Repeat left-aligned, X and Y
        /// right-aligned. Past a data set's last row, one empty cell spanning four columns is
        /// written. string.Format renders a null X or Y as empty.
        /// </summary>
        private void BuildHTMLTableDataRow(TableAxisViewModel tavm, StreamWriter streamWriter, int rowIndex)
        {
            foreach (var item in tavm.DataSets)
            {
                if (rowIndex < item.Rows.Count)
                {
                    streamWriter.Write(string.Format("<td class='left'>{0}</td>", item.Rows[rowIndex].Step));
                    streamWriter.Write(string.Format("<td class='left'>{0}</td>", item.Rows[rowIndex].Repeat));
                    streamWriter.Write(string.Format("<td class='right'>{0}</td>", item.Rows[rowIndex].X));
                    streamWriter.Write(string.Format("<td class='right'>{0}</td>", item.Rows[rowIndex].Y));
                }
                else
                {
                    streamWriter.Write(string.Format("<td colspan='{0}'></td>", DATA_COLUMNS_PER_DATASET));
                }
            }
        }
        /// <summary>
        /// Picks the graph setup and that graph's Y1 and Y2 axis views; any other number returns.
        /// The HTML page is not rebuilt here, so callers follow with BuildTableView.
        /// </summary>
        private void BuildTable(int plotNumber)
        {
            GraphSetupViewModel gs;
            TableAxisViewModel y1;
            TableAxisViewModel y2;
            switch (plotNumber)
            {
                case 1:
                    gs = GraphSetupViewModel1;
                    y1 = G1Y1;
                    y2 = G1Y2;
                    break;
                case 2:
                    gs = GraphSetupViewModel2;
                    y1 = G2Y1;
                    y2 = G2Y2;
                    break;
                default:
                    return;
            }

            // The graph setup fills both axis views. TableHeight and T1 or T2 are then announced
            // so bindings pick up the new row counts.
            gs.BuildTable(y1, y2);

            RaisePropertyChanged(nameof(TableHeight));

            switch (plotNumber)
            {
                case 1:
                    RaisePropertyChanged(nameof(T1));
                    break;
                case 2:
                    RaisePropertyChanged(nameof(T2));
                    break;
            }
        }
        #endregion

        #region data sets
        /// <summary>
        /// Opens a name dialog seeded with the selected data set's Filename. Close leaves the name
        /// unchanged.
        /// </summary>
        private void DataSetRenameExecute()
        {
            if (SelectedDataSet != null)
            {
                try
                {
                    new DataSetNameViewModel
                    {
                        NewName = SelectedDataSet.Filename,
                        OnApply = (sender) =>
                        {
                            // After the rename, both graphs and both sets of axis views are
                            // rebuilt and the page is regenerated, because the data set may be on
                            // either graph.
                            SelectedDataSet.Filename = sender.NewName;
                            TableLoading = true;
                            MainGraphInitialize(1);
                            MainGraphInitialize(2);
                            BuildTable(1);
                            BuildTable(2);
                            BuildTableView();
                            sender.Close();
                        },
                        OnCloseRequest = (sender) =>
                        {
                            sender.Close();
                        }
                    }.Show(MainWindowViewModel.Instance.Dialogs);
                }
                catch (Exception e)
                {
                    DebugQueue.Instance.Add
                        (DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.GUI,
                        "SetDataSetName", "SetDataSetName failed : " + e.Message);
                    _ = new MessageBoxViewModel("Error setting dataset name:\n" + e.Message, "Failed to set dataset name")
                    {
                        Buttons = (MessageBoxButton.OK),
                        Image = MessageBoxImage.Warning
                    }.Show(MainWindowViewModel.Instance.Dialogs);
                }
                finally
                {
                    // The finally block runs whether the dialog call returns or throws, refreshing
                    // both plots either way.
                    KickAllPlots();
                }
            }
        }

        /// <summary>
        /// Rename, remove and save are all enabled only while a data set is selected.
        /// </summary>
        private bool CanDataSetRename()
        {
            return (SelectedDataSet != null);
        }

        /// <summary>
        /// Asks for confirmation and acts only on OK.
        /// </summary>
        private void DataSetRemoveExecute()
        {
            if (SelectedDataSet != null)
            {
                if (new MessageBoxViewModel("Remove " + SelectedDataSet.Filename + "?", "Remove Dataset")
                {
                    Buttons = (MessageBoxButton.OKCancel),
                    Image = MessageBoxImage.Question
                }.Show(MainWindowViewModel.Instance.Dialogs) == MessageBoxResult.OK)
                {
                    // Removing the data set fires CollectionChanged, which detaches its property
                    // handler. The tooltip and load command are refreshed because the count may
                    // have dropped below MAX_DATASETS.
                    DataSets.Remove(SelectedDataSet);
                    RaisePropertyChanged(nameof(LoadDataSetToolTip));
                    DataSetLoad.RaiseCanExecuteChanged();
                }
            }
        }

        private bool CanDataSetRemove()
        {
            return (SelectedDataSet != null);
        }


        /// <summary>
        /// Does nothing when the collection is already empty. Otherwise it asks once for all data
        /// sets.
        /// </summary>
        private void DataSetRemoveAllExecute()
        {
            if (DataSets.Count > 0)
            {
                if (new MessageBoxViewModel("Remove all datasets?", "Remove All Datasets")
                {
                    Buttons = (MessageBoxButton.OKCancel),
                    Image = MessageBoxImage.Question
                }.Show(MainWindowViewModel.Instance.Dialogs) == MessageBoxResult.OK)
                {
                    // Clear empties the collection in one step, after which CanDataSetLoad is true
                    // again.
                    DataSets.Clear();
                    RaisePropertyChanged(nameof(LoadDataSetToolTip));
                    DataSetLoad.RaiseCanExecuteChanged();
                }
            }
        }

        private bool CanDataSetRemoveAll()
        {
            return DataSets.Count > 0;
        }


        /// <summary>
        /// Shows a single-file open dialog filtered to CSV, TXT and TSV, and starts loading only if
        /// the dialog returns true.
        /// </summary>
        public void DataSetLoadExecute()
        {
            OpenFileDialogViewModel dlg = new OpenFileDialogViewModel
            {
                Title = "Load Dataset ...",
                Filter = "Comma separated (.CSV)|*.CSV|Text File (.TXT)|*.TXT|Tab separated (.TSV)|*.TSV",
                Multiselect = false,
            };

            if (dlg.Show(MainWindowViewModel.Instance.Dialogs))
            {
                try
                {
                    // Parsing runs on a new STA thread that is not joined, so this method returns
                    // at once. LoadFile uses its default of adding the result through the
                    // dispatcher.
                    Thread t = new Thread(() =>
                    {
                        string delimiter;
                        // The extension match is case-insensitive through ToUpperInvariant. .CSV
                        // and unknown extensions use commas, while .TXT and .TSV use tabs. The
                        // delimiter also decides how LoadFile parses numbers.
                        switch (Path.GetExtension(dlg.FileName).ToUpperInvariant())
                        {
                            case ".CSV":
                                delimiter = ",";
                                break;
                            case ".TXT":
                                delimiter = "\t";
                                break;
                            case ".TSV":
                                delimiter = "\t";
                                break;
                            default:
                                delimiter = ",";
                                break;
                        }
                        LoadFile(dlg.FileName, delimiter);
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
                catch { }
            }
        }

        /// <summary>
        /// Loading is allowed while fewer than MAX_DATASETS data sets are present. For example, 9
        /// allows one more and 10 blocks loading.
        /// </summary>
        public bool CanDataSetLoad()
        {
            return DataSets.Count < MAX_DATASETS;
        }


        /// <summary>
        /// Needs a selected data set, which CanDataSetSave guards. The suggested file name comes
        /// from FormatSaveFileName applied to the data set's own file name.
        /// </summary>
        public void DataSetSaveExecute()
        {
            SaveFileDialogViewModel fd = new SaveFileDialogViewModel
            {
                Filter = "Comma separaterd (.CSV)|*.CSV|Text File (.TXT)|*.TXT|Tab separated (.TSV)|*.TSV",
                FileName = FormatSaveFileName(SelectedDataSet.Points.Filename)
            };

            // The same extension-to-delimiter rule as loading is used for the written file.
            if (fd.Show(MainWindowViewModel.Instance.Dialogs))
            {
                Exception writeError = null;
                try
                {
                    // Saving also runs on an STA thread, but Join blocks the caller until the file
                    // is written. An error there is caught on that thread and reported after Join.
                    Thread t = new Thread(() =>
                    {
                        string delimiter;
                        switch (Path.GetExtension(fd.FileName).ToUpperInvariant())
                        {
                            case ".CSV":
                                delimiter = ",";
                                break;
                            case ".TXT":
                                delimiter = "\t";
                                break;
                            case ".TSV":
                                delimiter = "\t";
                                break;
                            default:
                                delimiter = ",";
                                break;
                        }
                        try
                        {
                            SelectedDataSet.Points.WriteData(fd.FileName, delimiter, true);
                        }
                        catch (Exception e)
                        {
                            writeError = e;
                        }
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    t.Join();
                }
                catch { }
                // The error is reported here, on the calling thread after Join, both to DebugQueue
                // and in an error box.
                if (writeError != null)
                {
                    DebugQueue.Instance.Add
                        (DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.GUI,
                        "DataSetSave", "DataSetSave failed : " + writeError.Message);
                    _ = new MessageBoxViewModel("Error saving data set:\n" + writeError.Message, "Failed to Save")
                    {
                        Buttons = (MessageBoxButton.OK),
                        Image = MessageBoxImage.Error
                    }.Show(MainWindowViewModel.Instance.Dialogs);
                }
            }
        }

        public bool CanDataSetSave()
        {
            return (SelectedDataSet != null);
        }

        /// <summary>
        /// Treats the name as a composite format string with the current time as argument 0. For
        /// example, "scan" is returned unchanged, and "scan_{0:HHmm}" gets the current hour and
        /// minute inserted.
        /// </summary>
        private static string FormatSaveFileName(string name)
        {
            try
            {
                // A stray brace, or a placeholder index above 0 such as {1}, throws
                // FormatException, and the name is then returned unchanged.
                return string.Format(name, DateTime.Now);
            }
            catch (FormatException)
            {
                return name;
            }
        }

        /// <summary>
        /// Must run on the UI thread when DataSets is bound to the view, which is why LoadFile
        /// routes it through the dispatcher by default.
        /// </summary>
        public void AddDataSet(SMU.Model.SMUDataPoints smudataPoints, bool show, string filename)
        {
            // An OverWriteIndex inside the current range replaces that data set in place and keeps
            // its number. Any other value, including a negative one, appends with the number one
            // more than the current count. The replacement raises CollectionChanged with both old
            // and new items, so the property handlers move to the new view model.
            bool replace = smudataPoints.OverWriteIndex >= 0 && smudataPoints.OverWriteIndex < DataSets.Count;
            // For example, with 3 data sets, an OverWriteIndex of 1 replaces DataSets[1] and keeps
            // its Number. An OverWriteIndex of -1 or 3 appends a data set numbered 4.
            DataViewModel dvm = new DataViewModel(replace ? DataSets[smudataPoints.OverWriteIndex].Number : DataSets.Count + 1, show, filename, smudataPoints);
            if (replace)
            {
                DataSets[smudataPoints.OverWriteIndex] = dvm;
            }
            else
            {
                DataSets.Add(dvm);
            }
            // Selecting the new data set notifies the view and re-evaluates DataSetRemove. The
            // tooltip and load command follow because the count may now be MAX_DATASETS.
            SelectedDataSet = dvm;
            RaisePropertyChanged(nameof(LoadDataSetToolTip));
            DataSetLoad.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Load a CSV file and interpret the contents as Raw data and a measured data
        /// </summary>
        public void LoadFile(string filename, string delimiter, bool LoadInUIThread = true)
        {
            // Column positions within a data row. Each stays -1 until the header row assigns it.
            int ixIndex = -1;
            int ixDate = -1;
            int ixSystem = -1;
            int ixTime = -1;
            int ixStep = -1;
            int ixRepeat = -1;
            int ixVoltage = -1;
            int ixCurrent = -1;
            int ixMode = -1;
            int ixCV = -1;
            int ixCC = -1;
            SMU.Model.SMUDataPoints smudataPoints;
            // Display names of the eight required columns, in the same order as the array checked
            // after the header is read.
            string[] ccols = new string[] { "Index", "Time Stamp", "Elapsed Time", "Step", "Repeat", "Voltage", "Current", "Mode" };
            string name = Path.GetFileNameWithoutExtension(filename);

            // The outer catch covers failures before parsing starts, such as the parser being
            // unable to open the file.
            try
            {
                using (Microsoft.VisualBasic.FileIO.TextFieldParser tfp = new Microsoft.VisualBasic.FileIO.TextFieldParser(filename))
                {
                    try
                    {
                        // Each load builds a new point set with a voltage-type MathNone on a new
                        // GenericInstrument, voltage as the measurement type, and the file name
                        // without extension.
                        SMU.Model.MathNone mnone = new SMU.Model.MathNone(SMU.Model.MeasurementType.Voltage, new Instrument.GenericInstrument());
                        SMU.Model.MeasurementType mtype = SMU.Model.MeasurementType.Voltage;

                        smudataPoints = new SMU.Model.SMUDataPoints(DateTime.Now, mnone, mtype);
                        smudataPoints.Filename = Path.GetFileNameWithoutExtension(filename);
                        tfp.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                        tfp.SetDelimiters(delimiter);
                        // init stays true until the header row is seen, and rows before it other
                        // than #StartTime are ignored. start records whether StartTime has been
                        // set.
                        bool init = true;
                        bool start = false;
                        while (!tfp.EndOfData)
                        {
                            string[] fields = tfp.ReadFields();
                            if (fields.Length == 0)
                            {
                                continue;
                            }
                            // A #StartTime line sets the start time from its second field. Data
                            // rows set the start time only while start is still false, so this
                            // line takes precedence.
                            if (fields[0] == "#StartTime")
                            {
                                DateTime dt = ParseDateTimeString(fields[1]);
                                smudataPoints.StartTime = dt;
                                start = true;
                            }
                            else
                            {
                                // A row whose first field contains "Index", matched
                                // case-sensitively here, is taken as the header row.
                                if (fields[0].Contains("Index"))
                                {
                                    init = false;
                                    // find the indexes for the columns we care about
                                    for (int i = 0; i < fields.Length; i++)
                                    {
                                        string ccol = fields[i];
                                        // Column names are upper-cased and matched by substring,
                                        // and the first test that matches in this chain wins. For
                                        // example, Index, Time Stamp, Elapsed Time, Step, Repeat,
                                        // Voltage, Current and Mode map to 0 through 7, while a
                                        // column named Voltage Mode would count as voltage.
                                        if (ccol.ToUpperInvariant().Contains("INDEX"))
                                        {
                                            ixIndex = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("TIME STAMP") || ccol.ToUpperInvariant().Contains("DATE"))
                                        {
                                            ixDate = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("SYSTEM TIME"))
                                        {
                                            ixSystem = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("ELAPSED TIME") || ccol.ToUpperInvariant().Contains("MEASURED TIME"))
                                        {
                                            ixTime = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("STEP"))
                                        {
                                            ixStep = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("REPEAT") || ccol.ToUpperInvariant().Contains("ITERATION"))
                                        {
                                            ixRepeat = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("VOLTAGE") || ccol.ToUpperInvariant().Contains("M1"))
                                        {
                                            ixVoltage = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("CURRENT") || ccol.ToUpperInvariant().Contains("M2"))
                                        {
                                            ixCurrent = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("MODE"))
                                        {
                                            ixMode = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("CV"))
                                        {
                                            ixCV = i;
                                        }
                                        else if (ccol.ToUpperInvariant().Contains("CC"))
                                        {
                                            ixCC = i;
                                        }
                                    }
                                    // System time, CV and CC are optional, but the other eight
                                    // columns must all be found. For example, a header lacking
                                    // Repeat and Mode gives the list "Repeat, Mode".
                                    var X = new[] { ixIndex, ixDate, ixTime, ixStep, ixRepeat, ixVoltage, ixCurrent, ixMode };
                                    var list = "";
                                    for (int i = 0; i < X.Length; i++)
                                    {
                                        if (X[i] < 0)
                                        {
                                            if (list != "")
                                                list += ", ";
                                            list += ccols[i];
                                        }
                                    }
                                    // Any missing required column shows the list and returns, so
                                    // no data set is added for the file.
                                    if (list != "")
                                    {
                                        new MessageBoxViewModel(
                                            string.Format("Couldn't find the following columns in the file:\r\n{0}\r\nFile not loaded.", list),
                                            "Loading Data File")
                                        {
                                            Buttons = (MessageBoxButton.OK),
                                            Image = MessageBoxImage.Error
                                        }.Show(MainWindowViewModel.Instance.Dialogs);
                                        return;
                                    }
                                    // The header row itself is not stored as data.
                                    continue;
                                }
                                // Only rows after the header are converted into points.
                                if (init == false)
                                {
                                    // Index, Step and Repeat are parsed as unsigned integers. A
                                    // non-numeric or negative value throws and ends the load with
                                    // the generic error box.
                                    uint index = System.Convert.ToUInt32(fields[ixIndex]);
                                    // initial expected value in format of "28/01/2016, 15:52:32"
                                    DateTime date;
                                    // Without a system time column, the date column is parsed on
                                    // its own. Otherwise the two fields are joined with a space
                                    // before parsing.
                                    if (ixSystem == -1)
                                    {
                                        date = ParseDateTimeString(fields[ixDate]);
                                    }
                                    else
                                    {
                                        date = ParseDateTimeString(fields[ixDate] + " " + fields[ixSystem]);
                                    }
                                    // With no #StartTime line, the first data row's date becomes
                                    // the start time.
                                    if (start == false)
                                    {
                                        smudataPoints.StartTime = date;
                                        start = true;
                                    }

                                    double TimeS;
                                    ushort Step;
                                    uint Repeat;
                                    double M1;
                                    double M2;
                                    // Comma files parse decimals with the invariant culture, for
                                    // example 0.125. Tab and other files use the current culture,
                                    // so 0,125 parses to the same value under a culture that uses
                                    // a decimal comma.
                                    if (delimiter == ",")
                                    {
                                        TimeS = Convert.ToDouble(fields[ixTime], CultureInfo.InvariantCulture);
                                        Step = Convert.ToUInt16(fields[ixStep]);
                                        Repeat = Convert.ToUInt32(fields[ixRepeat]);
                                        M1 = Convert.ToDouble(fields[ixVoltage], CultureInfo.InvariantCulture);
                                        M2 = Convert.ToDouble(fields[ixCurrent], CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        //for tab seperated and others, use culture of data
                                        TimeS = Convert.ToDouble(fields[ixTime]);
                                        Step = Convert.ToUInt16(fields[ixStep]);
                                        Repeat = Convert.ToUInt32(fields[ixRepeat]);
                                        M1 = Convert.ToDouble(fields[ixVoltage]);
                                        M2 = Convert.ToDouble(fields[ixCurrent]);
                                    }
                                    bool CV = false;
                                    // CV and CC are true only when their column exists and its
                                    // text contains ON in any case.
                                    if (ixCV != -1 && fields[ixCV].ToUpperInvariant().Contains("ON"))
                                        CV = true;
                                    bool CC = false;
                                    if (ixCC != -1 && fields[ixCC].ToUpperInvariant().Contains("ON"))
                                        CC = true;
                                    SMU.Model.CHNL_MODE mode = SMU.Model.CHNL_MODE.CHNL_MODE_SV;
                                    // Mode codes are matched exactly and case-sensitively. Any
                                    // other text, such as "sv", becomes CHNL_MODE_SV.
                                    mode = fields[ixMode] switch
                                    {
                                        "SV" => SMU.Model.CHNL_MODE.CHNL_MODE_SV,
                                        "SC" => SMU.Model.CHNL_MODE.CHNL_MODE_SC,
                                        "LC" => SMU.Model.CHNL_MODE.CHNL_MODE_LC,
                                        "LR" => SMU.Model.CHNL_MODE.CHNL_MODE_LR,
                                        "LP" => SMU.Model.CHNL_MODE.CHNL_MODE_LP,
                                        "MV" => SMU.Model.CHNL_MODE.CHNL_MODE_MV,
                                        "MC" => SMU.Model.CHNL_MODE.CHNL_MODE_MC,
                                        "MR" => SMU.Model.CHNL_MODE.CHNL_MODE_MR,
                                        "MHR" => SMU.Model.CHNL_MODE.CHNL_MODE_MHR,
                                        _ => (SMU.Model.CHNL_MODE.CHNL_MODE_SV)
                                    };
                                    // Current (M2) is passed ahead of voltage (M1), the reverse of
                                    // the order the columns were read above. The four false flags
                                    // and the null argument are the same for every loaded point.
                                    SMU.Model.SMUDataPoint smudataPoint = new SMU.Model.SMUDataPoint(
                                        index, date, TimeS, Step, Repeat,
                                        M2, M1, mode, CV, CC, false, false, false, false, null);
                                    smudataPoints.Points.Add(smudataPoint);
                                }
                            }
                        }

                        // With the default LoadInUIThread, the add runs through the dispatcher, so
                        // the collection change seen by the view happens on the UI thread.
                        if (LoadInUIThread)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                AddDataSet(smudataPoints, true, name);
                            });
                        }
                        else
                        {
                            AddDataSet(smudataPoints, true, name);
                        }

                    }
                    catch
                    {
                        // Any parse or conversion failure ends here, including an index past the
                        // end of a short row, and nothing is added.
                        _ = new MessageBoxViewModel("An error occured while loading the file.", "Loading Data File")
                        {
                            Buttons = (MessageBoxButton.OK),
                            Image = MessageBoxImage.Error
                        }.Show(MainWindowViewModel.Instance.Dialogs);
                    }
                }
            }
            catch (Exception)
            {
                // The same generic message as the inner handler, shown for failures outside the
                // parsing loop.
                _ = new MessageBoxViewModel("An error occured while loading the file.", "Loading Data File")
                {
                    Buttons = (MessageBoxButton.OK),
                    Image = MessageBoxImage.Error
                }.Show(MainWindowViewModel.Instance.Dialogs);
            }
        }
        #endregion
        #region HTML

        /// <summary>
        /// open/close the display sections
        /// </summary>
        /// <param name="open"></param>
        public void OpenAllExpanders(bool open)
        {
        }

        #endregion

    }

}
