/*
 * Wraps one loaded data set for display: its number, a show flag, a file name, its SMUDataPoints
 * and four graph flags that raise change notifications. The constructor starts BuildStatistics on
 * a separate STA thread and returns at once. Nothing here waits for that thread, so statistics may
 * still be building when the view first reads Points.
 */
using System;
using System.Threading;

namespace SMU.ViewModel.Data
{
	public class DataViewModel : ViewModelBase
	{
		private Model.SMUDataPoints points;

		public DataViewModel(int number, bool show, string filename, Model.SMUDataPoints points)
		{
			Number = number;
			Show = show;
			Filename = filename;
			Points = points;
			// Points is set before the thread starts, because the thread reads it. The thread
			// reads the property when it runs, not a captured copy.
			Thread thread = new Thread(
				() =>
				{
					Points.BuildStatistics();
				});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		#region Validation

		public override string this[string columnName]
		{
			get
			{
				// No column is ever reported invalid.
				return "";
			}
		}

		#endregion Validation

		#region Public Properties

		public int Number { get; set; }

		public bool Show { get; set; }

		private string filename;

		public string Filename
		{
			get
			{
				return filename;
			}
			set
			{
				// An unchanged value raises no notification.
				if (filename != value)
				{
					filename = value;
					RaisePropertyChanged(nameof(Filename));
				}
			}
		}

		public string MathHeader
		{
			get
			{
				// A header that trims to "Math" shows as blank. For example " Math " gives "",
				// while "Math2" is returned as it is.
				if (Points.MathHeader.Trim() != "Math")
				{
					return Points.MathHeader;
				}
				return "";
			}
		}

		public Model.SMUDataPoints Points
		{
			get { return points; }
			set
			{
				// Unlike Filename, this raises a notification even when the same object is
				// assigned again.
				points = value;
				RaisePropertyChanged(nameof(Points));
			}
		}
        private bool graph1Primary;

        public bool Graph1Primary {
			get => graph1Primary;
			set
			{
				graph1Primary = value;
				RaisePropertyChanged(nameof(Graph1Primary));
			}
		}

		private bool graph2Primary;

        public bool Graph2Primary {
			get => graph2Primary;
			set
			{
				graph2Primary = value;
				RaisePropertyChanged(nameof(Graph2Primary));
			}
		}

		private bool graph1Secondary;

		public bool Graph1Secondary
		{
			get => graph1Secondary;
			set
			{
				graph1Secondary = value;
				RaisePropertyChanged(nameof(Graph1Secondary));
			}
		}

		private bool graph2Secondary;

		public bool Graph2Secondary
		{
			get => graph2Secondary;
			set
			{
				graph2Secondary = value;
				RaisePropertyChanged(nameof(Graph2Secondary));
			}
		}

		#endregion Public Properties

		public override void OpenAllExpanders(bool open)
		{ }
	}
}
