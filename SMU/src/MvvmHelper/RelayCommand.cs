using System.Windows.Input;

namespace MvvmHelper
{
	/// <summary>
	/// An ICommand that runs a delegate. Command getters make a new instance on each read, so
	/// CanExecuteChanged also follows WPF's CommandManager re-query.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;
		private readonly Predicate<object> canExecute;
		private event EventHandler canExecuteChanged;

		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
			this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add
			{
				canExecuteChanged += value;
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				canExecuteChanged -= value;
				CommandManager.RequerySuggested -= value;
			}
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}

		/// <summary>
		/// Bindings hold earlier instances, so the re-query reaches them through the CommandManager.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			canExecuteChanged?.Invoke(this, EventArgs.Empty);
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
