/*
 * Holds the options dialog's display and new-data flags, copies them into application settings
 * when confirmed, and asks its host to close it through DialogClosing. NewOptions seeds the flags
 * from saved settings, attaches the callbacks and shows the dialog by adding it to the main view
 * model's dialog collection. Ok saves the settings first and then runs OnOK. That callback closes
 * the dialog and pushes the four visibility settings to the main view model; the three new-data
 * flags are saved but not pushed.
 */
using System;
using System.Collections.Generic;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Properties;

namespace SMU.ViewModel;
public class OptionsViewModel : ObservableObject, IUserDialogViewModel
{
    #region Fields
    private bool smu1Visible;
    private bool smu2Visible;
    private bool graph1Visible;
    private bool graph2Visible;
    private bool newDataAnalyse;
    private bool newDataSave;
    private bool newDataRememberOptions;
    #endregion

    #region Properties
    /// <summary>
    /// Each get builds a new command; executing it persists the options through Ok.
    /// </summary>
    public RelayCommand OkCommand
    {
        get => new((p) => { Ok(); });
    }
    /// <summary>
    /// Cancel only closes; nothing is written to settings.
    /// </summary>
    public RelayCommand CancelCommand
    {
        get => new((p) => { Close(); });
    }
    /// <summary>
    /// When set, Ok hands control to this callback instead of closing itself, so the callback has
    /// to close the dialog.
    /// </summary>
    public Action<OptionsViewModel>? OnOK
    {
        get;
        set;
    }
    /// <summary>
    /// When set, RequestClose delegates to this callback instead of closing directly.
    /// </summary>
    public Action<OptionsViewModel>? OnCloseRequest
    {
        get;
        set;
    }
    public bool SMU1Visible
    {
        get => smu1Visible;
        set
        {
            smu1Visible = value;
            RaisePropertyChanged("SMU1Visible");
        }
    }
    public bool SMU2Visible
    {
        get => smu2Visible;
        set
        {
            smu2Visible = value;
            RaisePropertyChanged("SMU2Visible");
        }
    }
    public bool Graph1Visible
    {
        get => graph1Visible;
        set
        {
            graph1Visible = value;
            RaisePropertyChanged("Graph1Visible");
        }
    }
    public bool Graph2Visible
    {
        get => graph2Visible;
        set
        {
            graph2Visible = value;
            RaisePropertyChanged("Graph2Visible");
        }
    }
    public bool NewDataAnalyse
    {
        get => newDataAnalyse;
        set
        {
            newDataAnalyse = value;
            RaisePropertyChanged("NewDataAnalyse");
        }
    }
    public bool NewDataSave
    {
        get => newDataSave;
        set
        {
            newDataSave = value;
            RaisePropertyChanged("NewDataSave");
        }
    }
    public bool NewDataRememberOptions
    {
        get => newDataRememberOptions;
        set
        {
            newDataRememberOptions = value;
            RaisePropertyChanged("NewDataRememberOptions");
        }
    }
    #endregion

    #region Constructors

    public OptionsViewModel(bool isModal = true)
    {
        IsModal = isModal;
    }
    #endregion

    #region Functions
    public static void NewOptions(MainWindowViewModel mainVM)
    {
        new OptionsViewModel(isModal: true)
        {
            // Repeats the constructor argument; the private setter is reachable here because the
            // initializer runs inside the class.
            IsModal = true,
            SMU1Visible = (Settings.Default.SMU1Visible),
            SMU2Visible = (Settings.Default.SMU2Visible),
            Graph1Visible = (Settings.Default.Graph1Visible),
            Graph2Visible = (Settings.Default.Graph2Visible),
            NewDataAnalyse = (Settings.Default.NewDataAnalyse),
            NewDataSave = (Settings.Default.NewDataSave),
            NewDataRememberOptions = (Settings.Default.NewDataRememberOptions),
            OnOK = (sender) =>
            {
                sender.Close();
                // Reads back from Settings, which Ok has already written, so these values match
                // what the dialog held.
                mainVM.SMU1Visible = (Settings.Default.SMU1Visible);
                mainVM.SMU2Visible = (Settings.Default.SMU2Visible);
                mainVM.SmuDataViewModel.Graph1Visible = (Settings.Default.Graph1Visible);
                mainVM.SmuDataViewModel.Graph2Visible = (Settings.Default.Graph2Visible);
            },
            OnCloseRequest = (sender) =>
            {
                sender.Close();
            },
        }.Show(mainVM.Dialogs);
    }
    protected virtual void Ok()
    {
        Settings.Default.SMU1Visible = SMU1Visible;
        Settings.Default.SMU2Visible = SMU2Visible;
        Settings.Default.Graph1Visible = Graph1Visible;
        Settings.Default.Graph2Visible = Graph2Visible;
        Settings.Default.NewDataAnalyse = NewDataAnalyse;
        Settings.Default.NewDataSave = NewDataSave;
        Settings.Default.NewDataRememberOptions = NewDataRememberOptions;
        // Save writes the user settings to storage; without it the changes would last only for the
        // running session.
        Settings.Default.Save();
        if (OnOK is not null)
        {
            OnOK.Invoke(this);
            return;
        }
        Close();
    }
    public void Close()
    {
        // The null-conditional call skips raising the event when nothing has subscribed.
        DialogClosing?.Invoke(this, new EventArgs());
    }
    public void Show(IList<IDialogViewModel> collection)
    {
        // Showing consists only of adding this view model to the given collection.
        collection.Add(this);
    }

    public bool IsModal { get; private set; }

    public virtual void RequestClose()
    {
        if (OnCloseRequest is not null)
        {
            OnCloseRequest.Invoke(this);
        }
        else
        {
            Close();
        }
    }
    #endregion

    #region Events
    public event EventHandler? DialogClosing;
    #endregion
}
