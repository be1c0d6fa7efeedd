using MvvmHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace SMU.ViewModel
{
	/// <summary>
	/// Base of the view models: change and validity events, the validation rules its views hand
	/// over through AddRules, and the errors the views or the indexer report.
	/// </summary>
	public abstract class ViewModelBase : ObservableObject, IDataErrorInfo, INotifyDataErrorInfo
	{
		private bool isValid = true;
		// The text boxes are held as objects, so building a view model loads no WPF type; only the
		// methods that use them do.
		private readonly List<object> ruleTextBoxes = new List<object>();
		private readonly List<IViewModelUIRule> rules = new List<IViewModelUIRule>();
		private readonly Dictionary<object, bool> validity = new Dictionary<object, bool>();
		private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

		public event IsValidChangedHandler IsValidChanged;
		public event EventHandler ViewModelChanged;
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// The error of a property: by default the errors its views added for it.
		/// </summary>
		public virtual string this[string columnName]
		{
			get
			{
				return errors.TryGetValue(columnName, out List<string> list) ? string.Join("\r\n", list) : "";
			}
		}

		public string Error
		{
			get { return string.Join("\r\n", errors.Values.SelectMany(e => e)); }
		}

		public bool HasErrors
		{
			get { return errors.Count > 0; }
		}

		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName != null && errors.TryGetValue(propertyName, out List<string> list))
			{
				return list;
			}
			return Array.Empty<string>();
		}

		/// <summary>
		/// Records an error for a property; it stays until the property next raises a change.
		/// </summary>
		public void AddError(string propertyName, string message)
		{
			if (!errors.TryGetValue(propertyName, out List<string> list))
			{
				list = new List<string>();
				errors[propertyName] = list;
			}
			if (!list.Contains(message))
			{
				list.Add(message);
			}
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		protected override void RaisePropertyChanged(string propertyName = null, bool raiseHasChanged = false, bool raise = true, bool raiseValidationRequired = false)
		{
			if (propertyName != null && errors.Remove(propertyName))
			{
				ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
			}
			base.RaisePropertyChanged(propertyName, raiseHasChanged, raise, raiseValidationRequired);
		}

		public bool IsValid
		{
			get { return isValid; }
			set
			{
				isValid = value;
				RaisePropertyChanged(nameof(IsValid));
				IsValidChanged?.Invoke(this, new ViewModelUIValidationEventArgs(value, new ValidationResult(value, null)));
			}
		}

		/// <summary>
		/// Takes the view-model rules of a text box's binding: each one reports here when it has
		/// validated, and CheckRules asks the box again.
		/// </summary>
		public void AddRules(TextBox textBox)
		{
			BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
			if (expression == null || ruleTextBoxes.Contains(textBox))
			{
				return;
			}
			ruleTextBoxes.Add(textBox);
			foreach (ValidationRule rule in expression.ParentBinding.ValidationRules)
			{
				if (rule is IViewModelUIRule uiRule && !rules.Contains(uiRule))
				{
					uiRule.ValidationDone += ViewModel_ValidationDone;
					rules.Add(uiRule);
				}
			}
		}

		public virtual void ClearRules()
		{
			foreach (IViewModelUIRule rule in rules)
			{
				rule.ValidationDone -= ViewModel_ValidationDone;
			}
			rules.Clear();
			ruleTextBoxes.Clear();
			validity.Clear();
		}

		/// <summary>
		/// Validates every text box handed over by AddRules and adds each error, after the path,
		/// to the list.
		/// </summary>
		public bool CheckRules(ref List<string> errorMessages, string path)
		{
			bool valid = true;
			foreach (TextBox textBox in ruleTextBoxes)
			{
				BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
				if (expression == null)
				{
					continue;
				}
				expression.ValidateWithoutUpdate();
				foreach (ValidationError error in Validation.GetErrors(textBox))
				{
					valid = false;
					errorMessages.Add(path + error.ErrorContent);
				}
			}
			return valid;
		}

		/// <summary>
		/// Adds the indexer's error for the property, after the path, when there is one.
		/// </summary>
		protected bool ValidItem(string propertyName, ref List<string> errorMessages, string path)
		{
			string error = this[propertyName];
			if (string.IsNullOrEmpty(error))
			{
				return true;
			}
			errorMessages.Add(path + error);
			return false;
		}

		/// <summary>
		/// A rule or child view model has validated: the view model is valid while every source
		/// last reported valid, and its own IsValidChanged passes the result on.
		/// </summary>
		protected void ViewModel_ValidationDone(object sender, ViewModelUIValidationEventArgs e)
		{
			validity[sender ?? this] = e.IsValid;
			isValid = validity.Values.All(v => v);
			RaisePropertyChanged(nameof(IsValid));
			IsValidChanged?.Invoke(this, new ViewModelUIValidationEventArgs(isValid, e.Result));
		}

		public virtual void RaiseChangeEvent()
		{
			ViewModelChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void ChildPropertyChanged(object sender, EventArgs e)
		{
			RaiseChangeEvent();
		}

		public abstract void OpenAllExpanders(bool open);

		/// <summary>
		/// Lets the bindings waiting on the dispatcher push their values first.
		/// </summary>
		public void BindingWait()
		{
			Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Background);
		}
	}
}
