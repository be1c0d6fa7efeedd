using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMU.ViewModel
{
    /// <summary>
    /// Dialog that lets the user pick which column of a CSV/TXT/TSV file to import. It shows the
    /// column headers, the start of the file and the sample values of the chosen column.
    /// </summary>
    public class SelectCSVColumnViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Fields
        private readonly string separator;
        private int index;
        #endregion

        #region Constructors
        /// <summary>
        /// columns are the header names, sample the first part of the file and separator the
        /// field delimiter the file uses. The first column is chosen at first.
        /// </summary>
        public SelectCSVColumnViewModel(string[] columns, string sample, string separator, bool isModal = true)
        {
            Columns = columns;
            Sample = sample;
            this.separator = separator;
            IsModal = isModal;
            Index = 0;
        }
        #endregion

        #region Properties
        public RelayCommand OkCommand { get { return new RelayCommand(p => Ok(), p => Index >= 0 && Index < Columns.Length); } }
        public RelayCommand CancelCommand { get { return new RelayCommand(p => RequestClose()); } }

        public Action<SelectCSVColumnViewModel> OnOK { get; set; }
        public Action<SelectCSVColumnViewModel> OnCloseRequest { get; set; }

        public string[] Columns { get; }

        /// <summary>
        /// The start of the file, as read for the header.
        /// </summary>
        public string Sample { get; }

        /// <summary>
        /// The chosen column, counted from 0.
        /// </summary>
        public int Index
        {
            get => index;
            set
            {
                index = value;
                RaisePropertyChanged(nameof(Index));
                RaisePropertyChanged(nameof(ColumnValues));
            }
        }

        /// <summary>
        /// The chosen column's fields in the sample rows after the header, skipping blank and
        /// comment rows and rows too short to hold the column. The last row may be cut short by
        /// the sample's end.
        /// </summary>
        public List<string> ColumnValues
        {
            get
            {
                string[] rows = Sample.Replace("\r\n", "\n").Split('\n')
                    .Where(r => r.Length > 0 && r[0] != '#').ToArray();
                List<string> values = new List<string>();
                foreach (string row in rows.Skip(1))
                {
                    string[] fields = row.Split(separator);
                    if (Index >= 0 && fields.Length > Index)
                    {
                        values.Add(fields[Index]);
                    }
                }
                return values;
            }
        }
        #endregion

        #region Functions
        private void Ok()
        {
            if (OnOK != null)
            {
                OnOK(this);
            }
            else
            {
                Close();
            }
        }

        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }
            else
            {
                Close();
            }
        }

        public event EventHandler DialogClosing;
        #endregion
    }
}
