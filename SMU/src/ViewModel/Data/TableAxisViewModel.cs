/*
 * Keeps view-model state for tables of data sets. A TableAxisViewModel holds a collection of
 * TableData. Any change to that collection recomputes the largest index across the sets and stores
 * it in the axis's IndexesData. The same change re-announces the four positional slots DS1 to DS4
 * and their visibility flags, so bound views refresh. TableViewModel pairs two axes under one
 * name, and TimePlotItem is a plain time-value pair.
 */
using MvvmHelper;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SMU.Model;
using SMU.Model.Data;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace SMU.ViewModel.Data {
    /// <summary>
    /// A mutable point that pairs a timestamp with a value.
    /// </summary>
    public class TimePlotItem {

        public TimePlotItem(DateTime x, double y) {

            X = x;
            Y = y;
        }

        public DateTime X { get; set; }

        public double Y { get; set; }
    }


    public class TableAxisViewModel : ObservableObject {

        private string name;
        private IndexesData indexes;
        private ObservableCollection<TableData> dataSets;

        public TableAxisViewModel() {

            // Indexes must exist before DataSets changes, because the change handler writes
            // MaxIndex into it.
            Indexes = new IndexesData(10);
            DataSets = new ObservableCollection<TableData>();


            // After this subscription, every Add, Remove, Replace or Clear on the collection
            // reruns UpdateMaxIndex.
            DataSets.CollectionChanged += DataSets_CollectionChanged;
        }

        private void DataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            UpdateMaxIndex();
        }

        public string Name {

            get { return name; }
            set {

                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public IndexesData Indexes {

            get { return indexes; }
            set {

                indexes = value;
                RaisePropertyChanged("Indexes");
            }
        }

        public ObservableCollection<TableData> DataSets {

            get { return dataSets; }
            set {

                dataSets = value;
                RaisePropertyChanged("DataSets");
            }
        }

        /// <summary>
        /// Returns the first set by position, or null when there are fewer sets; DS2 to DS4 follow
        /// the same rule for positions 1 to 3, giving views fixed slots to bind to.
        /// </summary>
        public TableData DS1 {
            get {
                if (dataSets.Count > 0) { return dataSets[0]; };
                return null;
            }
        }

        public TableData DS2 {
            get {
                if (dataSets.Count > 1) { return dataSets[1]; } ;
                return null;
            }
        }

        public TableData DS3 {
            get {

                if (dataSets.Count > 2) { return dataSets[2]; } ;
                return null;
            }
        }

        public TableData DS4 {
            get {

                if (dataSets.Count > 3) { return dataSets[3]; };
                return null;
            }
        }

        /// <summary>
        /// True exactly when the matching slot holds a set; with two sets, DS1Visible and
        /// DS2Visible are true and the other two are false.
        /// </summary>
        public bool DS1Visible {

            get { return DS1 != null; }
        }

        public bool DS2Visible {

            get { return DS2 != null; }
        }

        public bool DS3Visible {

            get { return DS3 != null; }
        }

        public bool DS4Visible {

            get { return DS4 != null; }
        }




        /// <summary>
        /// Takes the largest GetMaxIndex over all sets, starting from 0, so an empty collection or
        /// all-negative results give 0; sets reporting 4 and 9 give 9. Stores the result in
        /// Indexes.MaxIndex and returns it.
        /// </summary>
        public Int32 UpdateMaxIndex() {

            Int32 max = 0;

            foreach (TableData data in DataSets) {

                Int32 currentMax = data.GetMaxIndex();
                if (currentMax > max) { max = currentMax; }
            }

            Indexes.MaxIndex = max;


            // The slot properties have no setters, so these events are the only signal that their
            // computed values may have changed.
            RaisePropertyChanged("DS1");
            RaisePropertyChanged("DS2");
            RaisePropertyChanged("DS3");
            RaisePropertyChanged("DS4");


            RaisePropertyChanged("DS1Visible");
            RaisePropertyChanged("DS2Visible");
            RaisePropertyChanged("DS3Visible");
            RaisePropertyChanged("DS4Visible");

            return max;
        }

        /// <summary>
        /// Same condition as DS1Visible: true when at least one set is present.
        /// </summary>
        public Boolean HasGraphData() {

            return DataSets.Count > 0;
        }




    }


    public class TableViewModel: ObservableObject {

        private string name;

        private TableAxisViewModel t1;
        private TableAxisViewModel t2;

        /// <summary>
        /// T1 and T2 are set through their setters, so change events fire during construction.
        /// </summary>
        public TableViewModel(string name, TableAxisViewModel axis1, TableAxisViewModel axis2) {

            Name = name;

            T1 = axis1;
            T2 = axis2;
        }

        public string Name {

            get { return name; }
            set {

                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public TableAxisViewModel T1 {

            get { return t1; }
            set {

                // This is a reference comparison, so assigning the same axis again raises no
                // PropertyChanged.
                if (t1 != value) {

                    t1 = value;
                    RaisePropertyChanged("T1");
                }
            }
        }

        public TableAxisViewModel T2 {

            get { return t2; }
            set {
                if (t2 != value) {
                    t2 = value;
                    RaisePropertyChanged("T2");
                }
            }
        }
    }
}
