// Stand-in for OxyPlot.Wpf (not served by NuGet here): the PlotView control, with Model and
// Controller, drawn plainly through WpfRenderContext; mouse and keys go to the controller.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a PlotModel. The model is attached to this view while it is loaded, so the model's
    /// InvalidatePlot redraws it; mouse and key input go to Controller (a default PlotController
    /// when none is set), which pans, zooms and shows the tracker through this view.
    /// </summary>
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            "Controller", typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        private readonly PlotController defaultController = new PlotController();
        private TrackerHitResult tracker;
        private OxyRect? zoomRectangle;

        /// <summary>
        /// A model serves one view at a time, so it is attached only while this view is loaded.
        /// </summary>
        public PlotView()
        {
            Focusable = true;
            ClipToBounds = true;
            Loaded += (s, e) =>
            {
                ((IPlotModel)Model)?.AttachPlotView(this);
                InvalidatePlot(true);
            };
            Unloaded += (s, e) => Detach(Model);
        }

        private void Detach(PlotModel model)
        {
            if (model != null && model.PlotView == this)
            {
                ((IPlotModel)model).AttachPlotView(null);
            }
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => Controller ?? defaultController;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            if (view.IsLoaded)
            {
                view.Detach((PlotModel)e.OldValue);
                ((IPlotModel)e.NewValue)?.AttachPlotView(view);
                view.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Updates the model and redraws, on the view's thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
                return;
            }
            if (Model != null)
            {
                lock (Model.SyncRoot)
                {
                    ((IPlotModel)Model).Update(updateData);
                }
            }
            InvalidateVisual();
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            tracker = trackerHitResult;
            InvalidateVisual();
        }

        public void HideTracker()
        {
            tracker = null;
            InvalidateVisual();
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
            zoomRectangle = rectangle;
            InvalidateVisual();
        }

        public void HideZoomRectangle()
        {
            zoomRectangle = null;
            InvalidateVisual();
        }

        public void SetCursorType(CursorType cursorType)
        {
            switch (cursorType)
            {
                case CursorType.Pan:
                    Cursor = Cursors.Hand;
                    break;
                case CursorType.ZoomRectangle:
                    Cursor = Cursors.Cross;
                    break;
                case CursorType.ZoomHorizontal:
                    Cursor = Cursors.SizeWE;
                    break;
                case CursorType.ZoomVertical:
                    Cursor = Cursors.SizeNS;
                    break;
                default:
                    Cursor = Cursors.Arrow;
                    break;
            }
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        /// <summary>
        /// Draws the background (the model's, else the control's, else transparent so the whole area
        /// takes the mouse), the model, then the zoom rectangle and the tracker text on top.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            Brush background = Model != null && Model.Background.IsVisible()
                ? new SolidColorBrush(WpfRenderContext.ToColor(Model.Background))
                : Background ?? Brushes.Transparent;
            drawingContext.DrawRectangle(background, null, area);

            if (Model == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            var rc = new WpfRenderContext(drawingContext, true);
            lock (Model.SyncRoot)
            {
                ((IPlotModel)Model).Render(rc, ActualWidth, ActualHeight);
            }
            rc.ResetClip();

            if (zoomRectangle.HasValue)
            {
                var fill = new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0x00));
                drawingContext.DrawRectangle(fill, new Pen(Brushes.Black, 1), WpfRenderContext.ToRect(zoomRectangle.Value));
            }

            if (tracker != null)
            {
                var text = new FormattedText(tracker.Text ?? tracker.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Black, 1.0);
                var box = new Rect(tracker.Position.X + 8, tracker.Position.Y + 8, text.Width + 8, text.Height + 6);
                if (box.Right > ActualWidth)
                {
                    box.X = Math.Max(0, tracker.Position.X - 8 - box.Width);
                }
                if (box.Bottom > ActualHeight)
                {
                    box.Y = Math.Max(0, tracker.Position.Y - 8 - box.Height);
                }
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(0xE0, 0xFF, 0xFF, 0xE0)), new Pen(Brushes.Black, 1), box);
                drawingContext.DrawText(text, new Point(box.X + 4, box.Y + 3));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled)
            {
                return;
            }
            Focus();
            CaptureMouse();
            var args = new OxyMouseDownEventArgs
            {
                ChangedButton = ToOxyButton(e.ChangedButton),
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers()
            };
            ActualController.HandleMouseDown(this, args);
            e.Handled = args.Handled;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() };
            ActualController.HandleMouseMove(this, args);
            e.Handled = args.Handled;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() };
            ActualController.HandleMouseUp(this, args);
            ReleaseMouseCapture();
            e.Handled = args.Handled;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ActualController.HandleMouseEnter(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ActualController.HandleMouseLeave(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() };
            ActualController.HandleMouseWheel(this, args);
            e.Handled = args.Handled;
        }

        /// <summary>
        /// Keys whose WPF name is also an OxyKey name (letters, digits, arrows, ...) go to the
        /// controller.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || !Enum.TryParse(e.Key.ToString(), out OxyKey key))
            {
                return;
            }
            var args = new OxyKeyEventArgs { Key = key, ModifierKeys = Modifiers() };
            ActualController.HandleKeyDown(this, args);
            e.Handled = args.Handled;
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyModifierKeys Modifiers()
        {
            var modifiers = OxyModifierKeys.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                modifiers |= OxyModifierKeys.Shift;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                modifiers |= OxyModifierKeys.Control;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                modifiers |= OxyModifierKeys.Alt;
            }
            return modifiers;
        }

        private static OxyMouseButton ToOxyButton(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return OxyMouseButton.Left;
                case MouseButton.Middle:
                    return OxyMouseButton.Middle;
                case MouseButton.Right:
                    return OxyMouseButton.Right;
                case MouseButton.XButton1:
                    return OxyMouseButton.XButton1;
                default:
                    return OxyMouseButton.XButton2;
            }
        }
    }
}
