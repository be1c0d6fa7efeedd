/*
 * Shared graph output and numeric helpers for view models. The print and save routines temporarily
 * restyle an OxyPlot model for a white page, with black text, border and axis lines and a visible
 * legend. They then export it and restore the saved styling in a finally block, so the on-screen
 * plot is put back even on failure. PNG exports and data writes run on a separate STA thread that
 * the caller waits on. Errors are captured, logged to DebugQueue and shown as a message box on the
 * calling thread. The remaining members are string extensions and in-place statistics: standard
 * deviation, quickselect-based order statistics and medians.
 */
using Instrument;
using MvvmHelper;
using OxyPlot;
using OxyPlot.Wpf;
using SMU.Model;
using SMU.ViewModel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using Utility;
using static Utility.StringHelpers;

namespace SMU.ViewModel
{
    internal static class ViewModelHelpers
    {
        /// <summary>
        /// Printing happens on the calling thread. Two leading newlines push the title down and 80
        /// extra units are added to the left padding; XpsExporter prints at 700 by 600.
        /// </summary>
        internal static void printGraphCommonExecute(PlotModel pPlotModel)
        {
            var padding = pPlotModel.Padding;
            var textColor = pPlotModel.TextColor;
            var plotAreaBorderColor = pPlotModel.PlotAreaBorderColor;
            var isLegendVisible = pPlotModel.IsLegendVisible;
            var oldTitle = pPlotModel.Title;
            try
            {
                pPlotModel.TextColor = OxyColors.Black;
                pPlotModel.PlotAreaBorderColor = OxyColors.Black;
                foreach (var xAxis in pPlotModel.Axes)
                {
                    xAxis.TicklineColor = OxyColors.Black;
                    xAxis.AxislineColor = OxyColors.Black;

                }
                pPlotModel.Title = "\n\n" + oldTitle;
                pPlotModel.IsLegendVisible = true;
                pPlotModel.Padding = new OxyThickness(padding.Left + 80, padding.Top, padding.Right, padding.Bottom);
                XpsExporter.Print(pPlotModel, 700, 600);
            }
            catch (RuntimeWrappedException ex)
            {
                // Wraps a thrown object that is not an Exception; its message is logged but not
                // shown in the box.
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.App, $"Print graph", $"Print failed 0x01 : {ex.Message}");
                new MessageBoxViewModel(
                    $"Error printing graph\n", "Failed to Print"
                    )
                { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
            }
            catch (Exception ex)
            {
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.App, $"Print graph", $"Print failed 0x02 : {ex.Message}");
                new MessageBoxViewModel(
                    $"Error printing graph:\n{ex.Message}", "Failed to Print"
                    )
                { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
            }
            finally
            {
                // Axis tick and line colors are reset to the saved plot-area border color, since
                // the axes' own earlier colors were not recorded.
                pPlotModel.Title = oldTitle;
                pPlotModel.Padding = padding;
                pPlotModel.TextColor = textColor;
                pPlotModel.PlotAreaBorderColor = plotAreaBorderColor;
                foreach (var xAxis in pPlotModel.Axes)
                {
                    xAxis.TicklineColor = plotAreaBorderColor;
                    xAxis.AxislineColor = plotAreaBorderColor;

                }
                pPlotModel.IsLegendVisible = isLegendVisible;
            }
        }
        internal static void saveGraphAsCommonExecute(PlotModel pPlotModel)
        {
            // Default file name is a timestamp followed by _PlotImage.png, and the filter offers
            // PNG, CSV, TXT and TSV.
            var dlg = new SaveFileDialogViewModel
            {
                Title = "Save graph as ...",
                Filter = "png image (.png)|*.png|Comma separated (.CSV)|*.CSV|Text File (.TXT)|*.TXT|Tab separated (.TSV)|*.TSV",
                FileName = $"{DateTime.Now.ToString("yyyyMMdd_HHmmss")}_PlotImage.png",
                CheckFileExists = false
            };

            if (dlg.Show(MainWindowViewModel.Instance.Dialogs))
            {
                // Lowercasing lets upper-case extensions such as .CSV from the filter match the
                // cases below; any other extension saves nothing.
                var extention = Path.GetExtension(dlg.FileName).ToLower();

                switch (extention)
                {
                    case ".png":
                        Exception pngError = null;
                        // PngExporter from OxyPlot.Wpf renders with WPF, which needs an STA
                        // thread. Join blocks the caller until export and restoration finish, so
                        // pngError is read only after the thread ends.
                        Thread thread = new Thread(() =>
                        {
                            var padding = pPlotModel.Padding;
                            var textColor = pPlotModel.TextColor;
                            var plotAreaBorderColor = pPlotModel.PlotAreaBorderColor;
                            var isLegendVisible = pPlotModel.IsLegendVisible;
                            var oldTitle = pPlotModel.Title;
                            try
                            {
                                pPlotModel.TextColor = OxyColors.Black;
                                pPlotModel.PlotAreaBorderColor = OxyColors.Black;
                                foreach (var xAxis in pPlotModel.Axes)
                                {
                                    xAxis.TicklineColor = OxyColors.Black;
                                    xAxis.AxislineColor = OxyColors.Black;
                                }
                                pPlotModel.IsLegendVisible = true;
                                // Writes a 600 by 400 image on a white background at 96 dpi.
                                PngExporter.Export(pPlotModel, dlg.FileName, 600, 400, OxyColors.White, 96);
                            }
                            catch (Exception ex)
                            {
                                pngError = ex;
                            }
                            finally
                            {
                                pPlotModel.TextColor = textColor;
                                // Title and padding are restored here though this branch never changes
                                // them; styling is restored even if Export throws.
                                pPlotModel.Title = oldTitle;
                                pPlotModel.Padding = padding;
                                pPlotModel.TextColor = textColor;
                                pPlotModel.PlotAreaBorderColor = plotAreaBorderColor;
                                foreach (var xAxis in pPlotModel.Axes)
                                {
                                    xAxis.TicklineColor = plotAreaBorderColor;
                                    xAxis.AxislineColor = plotAreaBorderColor;
                                }
                                pPlotModel.IsLegendVisible = isLegendVisible;
                            }

                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        thread.Join();
                        if (pngError != null)
                        {
                            DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.App, $"Save graph", $"Save failed : {pngError.Message}");
                            new MessageBoxViewModel(
                                $"Error saving graph:\n{pngError.Message}", "Failed to Save"
                                )
                            { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
                        }
                        break;
                    case ".csv":
                        WriteData(pPlotModel, dlg.FileName, ",");
                        break;
                    case ".txt":
                        // TXT and TSV both use a tab delimiter.
                        WriteData(pPlotModel, dlg.FileName, "\t");
                        break;
                    case ".tsv":
                        WriteData(pPlotModel, dlg.FileName, "\t");
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Writes every series as X and Y column pairs, replacing any existing file. Like the PNG
        /// path, it runs on an STA thread while the caller waits, and any exception is reported
        /// after Join.
        /// </summary>
        public static void WriteData(PlotModel pPlotModel, string filename, string delimiter)
        {
            Exception writeError = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {

                        // ASCII encoding turns any non-ASCII character, for example in a series
                        // title, into a question mark.
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.ASCII))
                        {
                            // The first line holds the target file name after a #, followed by the
                            // header row.
                            sw.WriteLine($"#{filename}");
                            var csvstring = "";
                            int nMaxPoints = 0;

                            // The header names every series, but only LineSeries add rows: a
                            // List<TimePlotItem> or List<DataPoint> is read as it is, other items
                            // through the series' Mapping. Other series types leave header columns
                            // without data.
                            var sources = new List<IList>();
                            foreach (var series in pPlotModel.Series)
                            {
                                if (csvstring != "") csvstring += delimiter;
                                // Each series adds two header columns named after its title; for
                                // example, a series titled Vout gives Vout.X and Vout.Y.
                                csvstring += $"{series.Title}.X{delimiter}{series.Title}.Y";
                                if (series is OxyPlot.Series.LineSeries ls)
                                {
                                    IList items = ls.ItemsSource is List<TimePlotItem> || ls.ItemsSource is List<DataPoint> ? (IList)ls.ItemsSource
                                        : ls.Mapping != null ? ls.ItemsSource.Cast<object>().Select(ls.Mapping).ToList() : new List<DataPoint>();
                                    // The longest series sets the row count, and shorter ones are
                                    // padded in later rows.
                                    if (nMaxPoints < items.Count) nMaxPoints = items.Count;
                                    sources.Add(items);
                                }
                            }

                            sw.WriteLine(csvstring);
                            // Each series contributes X, delimiter, Y, delimiter per row, or two
                            // bare delimiters once it runs out. Example with delimiter "," where
                            // series A has 3 points and B has 2: the third row is "xA,yA,,,".
                            for (int i = 0; i < nMaxPoints; i++)
                            {
                                var s = "";
                                foreach (IList items in sources)
                                {
                                    if (i < items.Count)
                                    {
                                        if (items[i] is TimePlotItem p)
                                        {
                                            // Time values are written with date, time and four
                                            // fractional-second digits; Y goes through
                                            // Model.Helpers.FileString with the delimiter.
                                            s += $"{p.X:yyyy-MM-dd HH:mm:ss.ffff}{delimiter}{Model.Helpers.FileString(p.Y, delimiter)}{delimiter}";
                                        }
                                        else if (items[i] is DataPoint d)
                                        {
                                            s += $"{Model.Helpers.FileString(d.X, delimiter)}{delimiter}{Model.Helpers.FileString(d.Y, delimiter)}{delimiter}";
                                        }
                                    }
                                    else s += $"{delimiter}{delimiter}";
                                }
                                sw.WriteLine(s);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    writeError = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (writeError != null)
            {
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.App, $"Save graph", $"Save failed : {writeError.Message}");
                new MessageBoxViewModel(
                    $"Error saving graph data:\n{writeError.Message}", "Failed to Save"
                    )
                { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(MainWindowViewModel.Instance.Dialogs);
            }


        }

        #region string extension

        /// <summary>
        /// Extension wrappers that forward to StringHelpers, so callers can write
        /// value.XmlEscape().
        /// </summary>
        internal static string XmlEscape(this string unescaped)
        {
            return StringHelpers.XmlEscape(unescaped);
        }

        internal static string XmlUnEscape(this string escaped)
        {
            return StringHelpers.XmlUnEscape(escaped);
        }
        #endregion

        /// <summary>
        /// Population standard deviation: it divides by n, not n-1, and returns 0 for fewer than
        /// two values. The sequence is enumerated three times (count, average, sum). Example: {2,
        /// 4} has mean 3, the squared deviations sum to 2, and sqrt(2/2) = 1.
        /// </summary>
        public static double StdDev(this IEnumerable<double> values)
        {
            double result = 0;
            int n = values.Count();
            if (n > 1)
            {
                double avg = values.Average();

                double sum = values.Sum(d => (d - avg) * (d - avg));
                result = Math.Sqrt(sum / n);
            }
            return result;
        }

        /// <summary>
        /// Based on Quickselect, Floyd and Rivest (selection algorithm)
        /// Can be used to obtain any n-order statistic. e.g. for median, use n = list.Count/2 (or list.Count), for first quartile use n = list.Count/4. etc. 
        /// ref : https://en.wikipedia.org/wiki/Quickselect
        /// https://stackoverflow.com/questions/7704737/what-is-the-most-efficient-way-to-get-the-median-of-an-unsorted-iliststring
        /// </summary>

        private static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null)
            where T : IComparable<T>
        {
            // When rnd is given, a random pivot is moved to end first. Everything not greater than
            // the pivot is swapped into a low block ending at lastLow, then the pivot goes right
            // after it. Its returned index is therefore its final sorted position within
            // start..end. Example: [3,1,2] with pivot 2 becomes [1,2,3] and returns 1.
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            var pivot = list[end];
            int lastLow = start - 1;
            for (int i = start; i < end; i++)
            {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }
            list.Swap(end, ++lastLow);
            return lastLow;
        }

        /// <summary>
        /// n is a zero-based index into the sorted order and must lie within the list; the list is
        /// reordered in place while searching.
        /// </summary>
        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null)
            where T : IComparable<T>
        {
            return NthOrderStatistic(list, n, 0, list.Count - 1, rnd);
        }

        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd)
            where T : IComparable<T>
        {
            // Each pass partitions the remaining range and keeps only the side containing n, until
            // the pivot lands exactly on n.
            while (true)
            {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            // Swapping an element with itself is skipped.
            if (i == j) return;
            var temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        /// <summary>
        /// For efficiency the list will be modified by this function, so use a temporary list if you don't want that:
        /// pList.ToList().Median()
        /// </summary>
        public static T Median<T>(this IList<T> list) where T : IComparable<T>
        {
            // This is an O(k)=O(list.Count) operation instead of O(n Log n) by sorting and grabbing the middle element.
            return list.NthOrderStatistic((list.Count - 1) / 2);
        }

        /// <summary>
        /// Projects the values into a new list first, so unlike the IList overload the source is
        /// not reordered. For an even count, (Count-1)/2 picks the lower middle value; for example,
        /// 4 values give index 1, the second smallest, rather than an average of the two.
        /// </summary>
        public static double Median<T>(this IEnumerable<T> sequence, Func<T, double> getValue)
        {
            var list = sequence.Select(getValue).ToList();
            var mid = (list.Count - 1) / 2;
            return list.NthOrderStatistic(mid);
        }
    }
}
