// Stand-in for the MvvmDialogs library (not served by NuGet here): the dialog host that a window
// binds to its view model's dialog list with DialogBehavior.DialogViewModels="{Binding Dialogs}".
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using MvvmDialogs.ViewModels;

namespace MvvmDialogs.Behaviors
{
    /// <summary>
    /// Shows each view model added to the bound list. A user dialog (IUserDialogViewModel) opens
    /// the Window that the DataTemplate keyed by its type holds in the resources; a framework
    /// dialog (message box, open or save file) is shown at once, inside the Add, and its result is
    /// written back before Add returns.
    /// </summary>
    public static class DialogBehavior
    {
        public static readonly DependencyProperty DialogViewModelsProperty = DependencyProperty.RegisterAttached(
            "DialogViewModels", typeof(IList), typeof(DialogBehavior), new PropertyMetadata(null, OnDialogViewModelsChanged));

        /// <summary>
        /// The handler attached to the bound list, kept per host so it can be detached again.
        /// </summary>
        private static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached(
            "Handler", typeof(NotifyCollectionChangedEventHandler), typeof(DialogBehavior), new PropertyMetadata(null));

        public static IList GetDialogViewModels(DependencyObject d)
        {
            return (IList)d.GetValue(DialogViewModelsProperty);
        }

        public static void SetDialogViewModels(DependencyObject d, IList value)
        {
            d.SetValue(DialogViewModelsProperty, value);
        }

        private static void OnDialogViewModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (FrameworkElement)d;

            if (e.OldValue is INotifyCollectionChanged oldList && host.GetValue(HandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
            {
                oldList.CollectionChanged -= oldHandler;
            }

            var list = e.NewValue as IList;
            if (list == null)
            {
                return;
            }

            NotifyCollectionChangedEventHandler handler = (sender, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (IDialogViewModel viewModel in args.NewItems)
                    {
                        ShowOnUiThread(host, list, viewModel);
                    }
                }
            };
            host.SetValue(HandlerProperty, handler);
            ((INotifyCollectionChanged)list).CollectionChanged += handler;

            // Dialogs added before the host was bound are shown once the host is on screen.
            if (list.Count > 0)
            {
                var waiting = list.Cast<IDialogViewModel>().ToList();
                RoutedEventHandler loaded = null;
                loaded = (s, a) =>
                {
                    host.Loaded -= loaded;
                    foreach (var viewModel in waiting)
                    {
                        Show(host, list, viewModel);
                    }
                };
                if (host.IsLoaded)
                {
                    loaded(host, null);
                }
                else
                {
                    host.Loaded += loaded;
                }
            }
        }

        /// <summary>
        /// A dialog added from a worker thread is shown on the host's thread; Invoke waits, so the
        /// result is still set before Add returns.
        /// </summary>
        private static void ShowOnUiThread(FrameworkElement host, IList list, IDialogViewModel viewModel)
        {
            if (host.Dispatcher.CheckAccess())
            {
                Show(host, list, viewModel);
            }
            else
            {
                host.Dispatcher.Invoke(() => Show(host, list, viewModel));
            }
        }

        private static void Show(FrameworkElement host, IList list, IDialogViewModel viewModel)
        {
            var owner = Window.GetWindow(host);

            if (PropertyType(viewModel, "Result") == typeof(MessageBoxResult))
            {
                ShowMessageBox(owner, viewModel);
                RemoveLater(host, list, viewModel);
            }
            else if (PropertyType(viewModel, "Result") == typeof(bool) && PropertyType(viewModel, "FileName") == typeof(string))
            {
                ShowFileDialog(owner, viewModel);
                RemoveLater(host, list, viewModel);
            }
            else if (viewModel is IUserDialogViewModel userDialog)
            {
                ShowWindow(host, owner, list, userDialog);
            }
            else
            {
                throw new InvalidOperationException($"No way to show the dialog {viewModel.GetType().FullName}.");
            }
        }

        /// <summary>
        /// Message box view models carry Message, Caption, Buttons, Image and a MessageBoxResult.
        /// </summary>
        private static void ShowMessageBox(Window owner, IDialogViewModel viewModel)
        {
            var message = (string)GetProperty(viewModel, "Message") ?? "";
            var caption = (string)GetProperty(viewModel, "Caption") ?? "";
            var buttons = (MessageBoxButton)(GetProperty(viewModel, "Buttons") ?? MessageBoxButton.OK);
            var image = (MessageBoxImage)(GetProperty(viewModel, "Image") ?? MessageBoxImage.None);

            MessageBoxResult result = HasBeenShown(owner)
                ? MessageBox.Show(owner, message, caption, buttons, image)
                : MessageBox.Show(message, caption, buttons, image);
            SetProperty(viewModel, "Result", result);
        }

        /// <summary>
        /// File dialog view models carry FileName and a bool Result; those with Multiselect are
        /// open dialogs, the others save dialogs. CheckFileExists is not passed to a save dialog,
        /// where it would refuse every new file.
        /// </summary>
        private static void ShowFileDialog(Window owner, IDialogViewModel viewModel)
        {
            Microsoft.Win32.FileDialog dialog;
            if (PropertyType(viewModel, "Multiselect") == typeof(bool))
            {
                dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = (bool)GetProperty(viewModel, "Multiselect") };
            }
            else
            {
                dialog = new Microsoft.Win32.SaveFileDialog();
            }

            foreach (var name in new[] { "Title", "Filter", "FileName", "InitialDirectory" })
            {
                if (GetProperty(viewModel, name) is string text)
                {
                    typeof(Microsoft.Win32.FileDialog).GetProperty(name).SetValue(dialog, text);
                }
            }

            bool result = (HasBeenShown(owner) ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
            if (result)
            {
                SetProperty(viewModel, "FileName", dialog.FileName);
                SetProperty(viewModel, "FileNames", dialog.FileNames);
                SetProperty(viewModel, "SafeFileName", dialog.SafeFileName);
                SetProperty(viewModel, "SafeFileNames", dialog.SafeFileNames);
            }
            SetProperty(viewModel, "Result", result);
        }

        /// <summary>
        /// Opens the Window held by the DataTemplate whose DataType is the view model's type (or
        /// the nearest base type with one). The view model closes it by raising DialogClosing; the
        /// user's close button asks the view model through RequestClose, and the window stays open
        /// if the view model does not close.
        /// </summary>
        private static void ShowWindow(FrameworkElement host, Window owner, IList list, IUserDialogViewModel viewModel)
        {
            DataTemplate template = null;
            for (var type = viewModel.GetType(); type != null && template == null; type = type.BaseType)
            {
                template = host.TryFindResource(new DataTemplateKey(type)) as DataTemplate;
            }
            if (!(template?.LoadContent() is Window window))
            {
                throw new InvalidOperationException($"No DataTemplate holding a Window for the dialog {viewModel.GetType().FullName}.");
            }

            window.DataContext = viewModel;
            if (HasBeenShown(owner))
            {
                window.Owner = owner;
            }

            bool closedByViewModel = false;
            bool windowClosing = false;
            EventHandler dialogClosing = null;
            dialogClosing = (s, e) =>
            {
                viewModel.DialogClosing -= dialogClosing;
                closedByViewModel = true;
                if (!windowClosing)
                {
                    window.Close();
                }
            };
            viewModel.DialogClosing += dialogClosing;

            window.Closing += (s, e) =>
            {
                if (closedByViewModel)
                {
                    return;
                }
                windowClosing = true;
                viewModel.RequestClose();
                windowClosing = false;
                e.Cancel = !closedByViewModel;
            };
            window.Closed += (s, e) => RemoveLater(host, list, viewModel);

            if (viewModel.IsModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// The list cannot change while it is raising the Add, so the shown view model is taken
        /// out of it afterwards.
        /// </summary>
        private static void RemoveLater(FrameworkElement host, IList list, IDialogViewModel viewModel)
        {
            host.Dispatcher.BeginInvoke(new Action(() => list.Remove(viewModel)));
        }

        /// <summary>
        /// A window can own dialogs only once it has a handle, that is after it was first shown.
        /// </summary>
        private static bool HasBeenShown(Window window)
        {
            return window != null && new WindowInteropHelper(window).Handle != IntPtr.Zero;
        }

        private static Type PropertyType(object target, string name)
        {
            return target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.PropertyType;
        }

        private static object GetProperty(object target, string name)
        {
            return target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(target);
        }

        private static void SetProperty(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite && property.PropertyType.IsInstanceOfType(value))
            {
                property.SetValue(target, value);
            }
        }
    }
}
