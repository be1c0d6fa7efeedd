/*
 * Holds one loaded data set for plotting: its number, a visibility flag, a file name, its points
 * and four independent flags for the two graphs. Only Points and the four flags raise change
 * notifications. Number, Show and Filename are plain properties, so bindings won't see later
 * changes to them.
 */
using MvvmHelper;

namespace SMU.Model.Data
{
    public class GraphData : ObservableObject
    {
        private SMUDataPoints points;
        private bool graph1Primary;
        private bool graph2Primary;
        private bool graph1Secondary;
        private bool graph2Secondary;
        // CONSTRUCTORS

        public GraphData(int number, bool show, string filename, SMUDataPoints points)
        {
            // The four graph flags are not set here, so a new data set starts with all of them
            // false.
            Number = number;
            Show = show;
            Filename = filename;
            Points = points;
        }
        public int Number { get; set; }

        public bool Show { get; set; }

        public string Filename { get; set; }
        public SMUDataPoints Points
        {
            get { return points; }
            set
            {
                points = value;
                RaisePropertyChanged("Points", false);
            }
        }

        /// <summary>
        /// Each flag setter raises its own property name, even when the value is unchanged.
        /// </summary>
        public bool Graph1Primary
        {
            get { return graph1Primary; }
            set
            {
                graph1Primary = value;
                RaisePropertyChanged("Graph1Primary", false);
            }
        }
        public bool Graph2Primary
        {
            get { return graph2Primary; }
            set
            {
                graph2Primary = value;
                RaisePropertyChanged("Graph2Primary", false);
            }
        }

        public bool Graph1Secondary
        {
            get { return graph1Secondary; }
            set
            {
                graph1Secondary = value;
                RaisePropertyChanged("Graph1Secondary", false);
            }
        }
        public bool Graph2Secondary
        {
            get { return graph2Secondary; }
            set
            {
                graph2Secondary = value;
                RaisePropertyChanged("Graph2Secondary", false);
            }
        }
    }
}
