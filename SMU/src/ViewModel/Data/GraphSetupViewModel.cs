/*
 * Holds the two ways of setting up one plot, a one-dataset setup and a two-dataset setup built on
 * the same dataset collection and plot number, and exposes the chosen one as GraphType. Any
 * property change inside the chosen setup is raised again as a GraphType change, so a single
 * listener here learns of every edit. BuildGraph and BuildTable forward to the chosen setup with
 * the current plot number.
 */
using MvvmHelper;
using System.Collections.ObjectModel;

namespace SMU.ViewModel.Data
{
    public class GraphSetupViewModel: ObservableObject
    {
        private ObservableCollection<GraphSetupBaseViewModel> graphTypes;
        private GraphSetupBaseViewModel graphType;
        private int plotNumber;

        public GraphSetupViewModel(ObservableCollection<DataViewModel> dataSets, int plotNumber)
        {
            PlotNumber = plotNumber;

            GraphTypes = new ObservableCollection<GraphSetupBaseViewModel>();
            GraphSetupOneDatasetViewModel oneGraph = new GraphSetupOneDatasetViewModel(dataSets, plotNumber);
            GraphTypes.Add(oneGraph);
            GraphTypes.Add(new GraphSetupTwoDatasetsViewModel(dataSets, plotNumber));



            // The one-dataset setup is the starting choice.
            GraphType = oneGraph;
        }

        private void GraphType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("GraphType");
        }

        public ObservableCollection<GraphSetupBaseViewModel> GraphTypes { get => graphTypes; set
            {
                if(value != graphTypes)
                {
                    graphTypes = value;
                    RaisePropertyChanged();
                }
            }
        }

        public GraphSetupBaseViewModel GraphType { get => graphType; set
            {
                if(value != graphType)
                {
                    // The old setup is unhooked first, so a setup that is no longer chosen stops
                    // raising GraphType changes. The value must not be null, because the handler
                    // is attached to it straight away.
                    if(graphType != null)
                        graphType.PropertyChanged -= GraphType_PropertyChanged;

                    graphType = value;
                    graphType.PropertyChanged += GraphType_PropertyChanged ;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsPlot1 => PlotNumber == 1;

        public bool IsPlot2 => PlotNumber == 2;

        /// <summary>
        /// IsPlot1 and IsPlot2 derive from this number, so both are raised with it.
        /// </summary>
        public int PlotNumber { get => plotNumber; set
            {
                if(plotNumber != value)
                {
                    plotNumber = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged("IsPlot1");
                    RaisePropertyChanged("IsPlot2");
                }
            }
        }

        public void BuildGraph(OxyPlot.PlotModel pm)
        {
            GraphType.BuildGraph(pm, plotNumber);
        }

        public void BuildTable(TableAxisViewModel tavm1, TableAxisViewModel tavm2)
        {
            GraphType.BuildTable(tavm1, tavm2, plotNumber);
        }
    }

}
