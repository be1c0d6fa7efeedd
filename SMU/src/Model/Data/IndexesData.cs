/*
 * Exposes a 1-based list of indexes up to MaxIndex for binding; changing MaxIndex also announces
 * Indexes so that bound lists rebuild.
 */
using MvvmHelper;
using System.Collections.ObjectModel;

namespace SMU.Model.Data
{
    public class IndexesData: ObservableObject
    {
        private int maxIndex;
        // CONSTRUCTORS
        public IndexesData(int maxIndex)
        {
            MaxIndex = maxIndex;
        }

        public int MaxIndex
        {
            get { return maxIndex; }
            set 
            {
                maxIndex = value;
                RaisePropertyChanged("Indexes", false);
                RaisePropertyChanged("MaxIndex", false);
            }
        }

        public ObservableCollection<int> Indexes
        {
            get
            {
                // A fresh collection is built on every read: maxIndex 3 gives 1, 2, 3, and zero or
                // a negative value gives an empty list.
                ObservableCollection<int> indexes = new ObservableCollection<int>();
                if (maxIndex > 0)
                {
                    for (int index = 1; index <= maxIndex; index++)
                    {
                        indexes.Add(index);
                    }
                }
                return indexes;
            }
        }
    }
}
