/*
 * Builds a fixed list of 50 series colour settings once, in the constructor. The list takes
 * indices 0 to 49 from GraphColours and is exposed read-only as Colours.
 */
using SMU.Model.Data;


using System.Collections.Generic;

using MvvmHelper;
namespace SMU.ViewModel.Data
{
	public class GraphColourViewModel : ObservableObject
	{
		public GraphColourViewModel(): base()
		{
			colours = new List<GraphSeriesSettings>();
			for (int i = 0; i < 50; i++)
			{
				GraphSeriesSettings colour = GraphColours.GetSeriesColour(i);
				colours.Add(colour);
			}

			RaisePropertyChanged(nameof(Colours));
		}

		 private List<GraphSeriesSettings> colours;

		public List<GraphSeriesSettings> Colours { get => colours;}
	}
}
