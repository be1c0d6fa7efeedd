/*
 * Hosts an OxyPlot view named MyPlot. The constructor gives it a controller with wheel zoom,
 * left-button panning, hover tracking and touch pan/zoom, and it removes the right-button binding.
 * The RelayCommands switch the left button between panning and rectangle zoom. CurrentCommand
 * records the chosen mode, and each mode command's can-execute test reads it. Other commands reset
 * the axes or export the current model to PNG, PDF or SVG. A save dialog shown through
 * MainWindowViewModel.Instance.Dialogs supplies the file path for each export.
 */
using MvvmHelper;
using OxyPlot;
using OxyPlot.Wpf;
using SMU.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
    public partial class MyPlotView : UserControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(MyPlotView), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Backing field that the Model property reads and writes.
        /// </summary>
        private PlotModel plotModel;

        /// <summary>
        /// The controller is built after InitializeComponent because MyPlot is created there.
        /// </summary>
        public MyPlotView()
        {
            InitializeComponent();

            // Create a new plot controller
            var plotController = new PlotController();
            // Bind the mouse wheel to the zoom action
            plotController.BindMouseWheel(PlotCommands.ZoomWheel);
            // Bind the left mouse button down to the pan action
            plotController.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);

            // Only report tracker data for the closest point on selected series
            plotController.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);
            // Removes the right-button-down binding, so pressing that button does nothing on the
            // plot.
            plotController.UnbindMouseDown(OxyMouseButton.Right);
            // Bind touch gestures
            plotController.BindTouchDown(PlotCommands.PanZoomByTouch);

            // Set the new controller for the plot
            MyPlot.Controller = plotController;
        }

        public PlotModel Model
        {
            get => plotModel;
            set => plotModel = value;
        }

        /// <summary>
        /// Each read builds a new RelayCommand. Its can-execute test returns false while
        /// CurrentCommand is already Pan.
        /// </summary>
        public RelayCommand SetPanCommand
        {
            get
            {
                return new RelayCommand((p) => {
                    OnSetPanCommand();
                },
                (p) => { return this.IsPanEnabledFunc();});
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. Its can-execute test returns false while the mode
        /// is already ZoomByRectangle.
        /// </summary>
        public RelayCommand SetZoomByRectangleCommand
        {
            get
            {
                return new RelayCommand(
                    (p) => {
                        OnSetZoomByRectangleCommand();
                        },
                    (p)=> {
                        return this.IsZoomByRectangleEnabledFunc(); });
            }
        }

        /// <summary>
        /// Built with only an execute action and no can-execute test.
        /// </summary>
        public RelayCommand ResetZoomCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    this.ResetZoom();
                });
            }
        }

        public RelayCommand ExportPNGCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    this.ExportPNG();
                });
            }
        }

        public RelayCommand ExportPDFCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    this.ExportPDF();
                });
            }
        }

        public RelayCommand ExportSVGCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    this.ExportSVG();
                });
            }
        }

        /// <summary>
        /// False only in Pan mode, so the pan command cannot run while panning is already active.
        /// </summary>
        private bool IsPanEnabled
        {
            get
            {
                return this.CurrentCommand != PlotCommandTypes.Pan;
            }
        }
        private bool IsPanEnabledFunc()
        {
            return this.IsPanEnabled;
        }

        private bool IsZoomByRectangleEnabled
        {
            get
            {
                return this.CurrentCommand != PlotCommandTypes.ZoomByRectangle;
            }
        }
        private bool IsZoomByRectangleEnabledFunc()
        {
            return this.IsZoomByRectangleEnabled;
        }

        /// <summary>
        /// The two modes the left mouse button can be switched between.
        /// </summary>
        public enum PlotCommandTypes
        {
            Pan,
            ZoomByRectangle
        }

        /// <summary>
        /// Starts as Pan, the enum's zero value, which matches the PanAt binding the constructor
        /// installs.
        /// </summary>
        public virtual PlotCommandTypes CurrentCommand { get; set; }

        private void ResetZoom()
        {
            // Reset the axes
            MyPlot.Model.ResetAllAxes();
            // Passing false redraws the plot without refreshing series data, since only the axis
            // ranges changed.
            MyPlot.Model.InvalidatePlot(false);
        }

        private void CopyToClipboard()
        {
        }

        private void Print()
        {
        }


        /// <summary>
        /// Renders at a fixed 600 by 400 pixels on a white background.
        /// </summary>
        private void ExportPNG()
        {
            // Create a new PNG exporter
            var pngExporter = new PngExporter { Width = 600, Height = 400, Background = OxyColors.White };
            // The default name embeds the time as yyyyMMdd_HHmmss, so saves made in different
            // seconds get different names that sort by time.
            var fileName = $"Graph {DateTime.Now.ToString("yyyyMMdd_HHmmss")}.png";

            // Create the dialog
            var saveFileDialog = new SaveFileDialogViewModel
            {
                Title = "Save Graph as PNG",
                Filter = "PNG Files (*.png)|*.png",
                FileName = fileName,
                CheckFileExists = false,
            };

            // Nothing is written when Show returns false.
            if (saveFileDialog.Show(MainWindowViewModel.Instance.Dialogs))
            {
                // Export the model to the file
                pngExporter.ExportToFile(MyPlot.Model, saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Writes through a stream instead of a path. File.Create overwrites any existing file at
        /// that path, and the using block closes the file even if Export throws.
        /// </summary>
        private void ExportPDF()
        {
            // Create a new PDF exporter
            var pdfExporter = new PdfExporter { Width = 600, Height = 400, Background = OxyColors.White };
            var fileName = $"Graph {DateTime.Now.ToString("yyyyMMdd_HHmmss")}.pdf";

            // Create the dialog
            var saveFileDialog = new SaveFileDialogViewModel
            {
                Title = "Save Graph as PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                FileName = fileName,
                CheckFileExists = false,
            };

            if (saveFileDialog.Show(MainWindowViewModel.Instance.Dialogs))
            {
                // Export the model to the file
                using (var file = File.Create(saveFileDialog.FileName))
                {
                    pdfExporter.Export(MyPlot.Model, file);
                }
            }
        }

        private void ExportSVG()
        {
            // Create a new SVG exporter
            var svgExporter = new OxyPlot.Wpf.SvgExporter { Width = 600, Height = 400 };
            var fileName = $"Graph {DateTime.Now.ToString("yyyyMMdd_HHmmss")}.svg";

            // Create the dialog
            var saveFileDialog = new SaveFileDialogViewModel
            {
                Title = "Save Graph as SVG",
                Filter = "SVG Files (*.svg)|*.svg",
                FileName = fileName,
                CheckFileExists = false,
            };

            // Nothing is written when Show returns false. Otherwise the file is created or
            // overwritten and then closed by the using block.
            if (saveFileDialog.Show(MainWindowViewModel.Instance.Dialogs))
            {
                // Export the model to the file
                using (var file = File.Create(saveFileDialog.FileName))
                {
                    svgExporter.Export(MyPlot.Model, file);
                }
            }
        }

        /// <summary>
        /// Rebinds the left button to PanAt and records Pan, which makes the pan command's
        /// can-execute test return false.
        /// </summary>
        private void OnSetPanCommand()
        {
            // Bind the left mouse button down to the pan action
            MyPlot.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            this.CurrentCommand = PlotCommandTypes.Pan;
        }

        /// <summary>
        /// Rebinds the left button to OxyPlot's rectangle-zoom command and records ZoomByRectangle,
        /// which makes the zoom command's can-execute test return false.
        /// </summary>
        private void OnSetZoomByRectangleCommand()
        {
            // Bind the left mouse button down to the zoom action using the default rectangle zoom action
            MyPlot.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);
            this.CurrentCommand = PlotCommandTypes.ZoomByRectangle;
        }

        private void UpdateButtons()
        {
            // Update the button states
            this.SetPanCommand.RaiseCanExecuteChanged();
            this.SetZoomByRectangleCommand.RaiseCanExecuteChanged();
        }
    }
}
