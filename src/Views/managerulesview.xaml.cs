/*
 * Code-behind for a window that shows three views in one place: the rule list, a connections log,
 * and a list of executables found by scanning a folder. ViewComboBox switches between them and
 * SetActiveView shows the matching grid. Each view loads through its own lazily created
 * BackgroundWorker, and all three share one DoWork handler and one Completed handler. The task
 * value passed to the worker picks the work, and the returned TaskResult routes the data into the
 * ObservableCollection bound to that view's grid. Selection handlers set boolean properties that
 * enable or disable actions, and rule changes go to the service through ProxyClient after a JSON
 * copy into the service's rule type. Combo box choices and column visibility, order and width are
 * read from the registry in the constructor and written back in OnClosing.
 */
namespace WindowsFirewallControl.Views
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Timers;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using Microsoft.Win32;
  using Enums;
  using Model;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;
  using Services;
  using Utils;
  using ViewModels.MainPanel;
  using Button = System.Windows.Controls.Button;
  using ComboBox = System.Windows.Controls.ComboBox;
  using ContextMenu = System.Windows.Controls.ContextMenu;
  using DataGrid = System.Windows.Controls.DataGrid;
  using DataGridCell = System.Windows.Controls.DataGridCell;
  using DataGridColumn = System.Windows.Controls.DataGridColumn;
  using Image = System.Windows.Controls.Image;
  using ManageView = Proxy.ManageView;
  using MenuItem = System.Windows.Controls.MenuItem;
  using MessageBox = System.Windows.MessageBox;
  using RuleData = Proxy.RuleData;

  #endregion

  /// <summary>
  /// Interaction logic for ManageRulesView.xaml
  /// </summary>
  public partial class ManageRulesView
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the ManageRulesView class.
    /// </summary>
    public ManageRulesView(ManageView manageView)
    {
      // The whole constructor is wrapped so that any failure is written to the event log under
      // source "WFC" with id 194 instead of escaping. The window then keeps whatever state it
      // reached, so steps after the failing one, such as attaching the combo box handlers, do not
      // happen.
      try
      {
        // The window is its own binding source, so XAML bindings resolve to the properties below,
        // such as RuleItems, CanQuery and AllowedConnections.
        DataContext = this;

        // Only the backing fields are set here, not the properties, so neither SetLog nor the
        // BlockedConnections confirmation dialog runs during construction. Any other Log value
        // leaves both flags at false.
        switch (Manager.Instance.Log)
        {
          case Log.All:
            m_AllowedConnections = true;
            m_BlockedConnections = true;
            break;
          case Log.Allowed:
            m_AllowedConnections = true;
            break;
          case Log.Blocked:
            m_BlockedConnections = true;
            break;
        }

        // InitializeComponent must run before any named control is used; every step below touches
        // RulesGrid, LogGrid or one of the combo boxes.
        InitializeComponent();

        // For ManageRules this also calls RefreshRulesList, which only starts a load when
        // ViewComboBox already has index 0.
        SetActiveView(manageView);

        // This fills both visibility dictionaries. ContextMenuOpened, ColumnHeaderClick and
        // OnClosing all read them and expect them to be filled.
        RestoreColumnsVisibility();
        // Order is restored before width. Each restore call leaves the XAML layout unchanged when
        // the registry value is null or holds the wrong number of entries.
        RestoreColumnsOrder(RulesGrid, RegistryServices.GetValue(RegValue.RulesColumnsOrder));
        RestoreColumnsOrder(LogGrid, RegistryServices.GetValue(RegValue.LogColumnsOrder));
        RestoreColumnsSize(RulesGrid, RegistryServices.GetValue(RegValue.RulesColumnsSize));
        RestoreColumnsSize(LogGrid, RegistryServices.GetValue(RegValue.LogColumnsSize));
        // ViewComboBox gets its index here, before its handler is attached. The view itself was
        // already applied by SetActiveView above.
        SetActiveDataGrid(manageView);

        // The indices are stored as invariant strings. Convert.ToInt32 turns a null string into 0
        // and throws on non-numeric text, which the catch below logs. The indices are set before
        // the SelectionChanged handlers are attached, so these assignments start no refresh.
        RulesDisplayComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.RulesDisplay));
        RulesFilterComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.RulesFilter));
        LogConnectionsComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogConnections));

        // This repeats the mapping in LogConnectionsComboBoxSelectionChanged, because that handler
        // is not attached yet and the field must match the restored index. Any other index keeps
        // the field's initial 5157.
        switch (LogConnectionsComboBox.SelectedIndex)
        {
          case 0:
            m_EventId = 5157;
            break;
          case 1:
            m_EventId = 5156;
            break;
        }

        // Index 0 gives direction 0 and index 1 gives direction 1. This value is passed straight
        // to GetLogConnections.
        LogDirectionComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogDirection));

        switch (LogDirectionComboBox.SelectedIndex)
        {
          case 0:
            m_Direction = 0;
            break;
          case 1:
            m_Direction = 1;
            break;
        }

        LogTimeFrameComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogTimeFrame));

        // The time frame becomes a negative day count passed to GetLogConnections: index 0 gives
        // -1, index 1 gives -3 and index 2 gives -7. Any other index keeps the initial -1.
        switch (LogTimeFrameComboBox.SelectedIndex)
        {
          case 0:
            m_Days = -1;
            break;
          case 1:
            m_Days = -3;
            break;
          case 2:
            m_Days = -7;
            break;
        }

        // Later view switches through SetActiveView and worker completions reassign this grid.
        SelectedDataGrid = RulesGrid;

        // Subscribe to callbacks
        ProxyClient.CallbackRefresh += RefreshRulesCallback;

        // Subscribe to events
        ViewComboBox.SelectionChanged += ViewComboBoxSelectionChanged;
        // Handlers are attached only after every index above is set, so the restored selections
        // start no loads of their own.
        RulesDisplayComboBox.SelectionChanged += RulesDisplayComboBoxSelectionChanged;
        RulesFilterComboBox.SelectionChanged += RulesFilterComboBoxSelectionChanged;
        LogConnectionsComboBox.SelectionChanged += LogConnectionsComboBoxSelectionChanged;
        LogDirectionComboBox.SelectionChanged += LogDirectionComboBoxSelectionChanged;
        LogTimeFrameComboBox.SelectionChanged += LogTimeFrameComboBoxSelectionChanged;
      }
      catch (Exception ex)
      {
        // 194 is the event id for a failed construction.
        EventLog.WriteEntry("WFC", "ManageRulesView failed ! \n" + ex, EventLogEntryType.Error, 194);
      }
    }

    #endregion

    #region Private Applicant Methods

    /// <summary>
    /// Maps a ManageView to ViewComboBox index 0, 1 or 2. Once the handler is attached, changing
    /// the index runs ViewComboBoxSelectionChanged and SetActiveView. Any other value leaves the
    /// index unchanged.
    /// </summary>
    internal void SetActiveDataGrid(ManageView manageView)
    {
      switch (manageView)
      {
        case ManageView.ManageRules:
          ViewComboBox.SelectedIndex = 0;
          break;
        case ManageView.ConnectionsLog:
          ViewComboBox.SelectedIndex = 1;
          break;
        case ManageView.NewRulesWizard:
          ViewComboBox.SelectedIndex = 2;
          break;
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets the BackgroundWorker Object for retrieving rules
    /// </summary>
    public BackgroundWorker WorkerRules
    {
      // The worker is created on first access with cancellation support. It shares its handlers
      // with the other two workers, so RunWorkerAsync must be given a BackgroundWorkerTask that
      // tells DoWork what to load.
      get
      {
        if (ReferenceEquals(m_WorkerRules, null))
        {
          m_WorkerRules = new BackgroundWorker { WorkerSupportsCancellation = true };
          m_WorkerRules.DoWork += BackgroundWorkerDoWork;
          m_WorkerRules.RunWorkerCompleted += BackgroundWorkerCompleted;
        }

        return m_WorkerRules;
      }
    }

    /// <summary>
    /// Gets the BackgroundWorker Object for retrieving log
    /// </summary>
    public BackgroundWorker WorkerLog
    {
      // The log worker is set up like WorkerRules. Having a separate instance lets a log query run
      // while the rules or files are loading.
      get
      {
        if (ReferenceEquals(m_WorkerLog, null))
        {
          m_WorkerLog = new BackgroundWorker { WorkerSupportsCancellation = true };
          m_WorkerLog.DoWork += BackgroundWorkerDoWork;
          m_WorkerLog.RunWorkerCompleted += BackgroundWorkerCompleted;
        }

        return m_WorkerLog;
      }
    }

    /// <summary>
    /// Gets the BackgroundWorker Object for retrieving files
    /// </summary>
    public BackgroundWorker WorkerFiles
    {
      // The files worker is set up like WorkerRules; it runs the recursive folder scan of
      // FolderPath.
      get
      {
        if (ReferenceEquals(m_WorkerFiles, null))
        {
          m_WorkerFiles = new BackgroundWorker { WorkerSupportsCancellation = true };
          m_WorkerFiles.DoWork += BackgroundWorkerDoWork;
          m_WorkerFiles.RunWorkerCompleted += BackgroundWorkerCompleted;
        }

        return m_WorkerFiles;
      }
    }

    /// <summary>
    /// Sent to the service background thread
    /// </summary>
    private enum BackgroundWorkerTask
    {
      /// <summary>
      /// These values are passed as the argument to RunWorkerAsync, and BackgroundWorkerDoWork
      /// compares the argument against each one in turn.
      /// </summary>
      GetRules,
      GetLog,
      GetFiles
    }

    /// <summary>
    /// Used for BackgroundWorker result distinction
    /// </summary>
    private enum TaskResult
    {
      /// <summary>
      /// DoWork stores one of these values as its result so the shared Completed handler knows
      /// which collection to fill.
      /// </summary>
      RulesLoaded,
      LogLoaded,
      FilesLoaded
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Occurs when the user successfully created a new rule.
    /// </summary>
    internal static event CallbackOperationSuccessful CallbackToCloseClickDialog;
    /// <summary>
    /// ClickExtension assigns a lambda to the static event that closes the open UserDialog on its
    /// own dispatcher. TimerElapsed raises it once a target program has been picked.
    /// </summary>
    internal delegate void CallbackOperationSuccessful();

    #endregion

    #region Private Fields

    /// <summary>
    /// The status text while a log or file query runs is language item 723 followed by item 794 in
    /// parentheses. The idle text below is item 723 alone.
    /// </summary>
    private readonly string m_Busy = string.Format("{0} ({1})", Lang.Items["723"], Lang.Items["794"]);
    private readonly string m_Idle = Lang.Items["723"];
    /// <summary>
    /// These counters are filled only by the default branch of RulesGridSelectionChanged, which
    /// handles two or more selected rules.
    /// </summary>
    private int m_SelectedCount;
    private int m_AllowCount;
    private int m_BlockCount;
    private int m_EnabledCount;
    private int m_DisabledCount;
    /// <summary>
    /// This is the grid of the view on screen. AllowThisProgram, BlockThisProgram,
    /// CustomizeAndCreate, ExtraClick, the sort reset and the CanRequest check all act on it.
    /// </summary>
    private DataGrid SelectedDataGrid { get; set; }
    /// <summary>
    /// Each key is a column's localized header text and each value is '1' for visible or '0' for
    /// hidden. The first entry is the sort-reset menu item, which SaveColumnsVisibility strips.
    /// </summary>
    private readonly Dictionary<string, char> m_RulesColumnsVisibility = new Dictionary<string, char>();
    private readonly Dictionary<string, char> m_LogColumnsVisibility = new Dictionary<string, char>();
    /// <summary>
    /// Holds "Allow" or "Block" from the moment a browse or click button is pressed until the rule
    /// is created. It is reset to empty afterwards.
    /// </summary>
    private string m_TempAction = string.Empty;
    /// <summary>
    /// These lists are written on the worker thread in DoWork, then drained into the bound
    /// collections and cleared on the UI thread in Completed.
    /// </summary>
    private List<RuleData> m_RulesFromService = new List<RuleData>();
    private List<RuleData> m_LogItemsFromService = new List<RuleData>();
    /// <summary>
    /// The files scan appends to this readonly list, and Completed copies its contents out and
    /// clears it, so each scan starts empty.
    /// </summary>
    private readonly List<RuleData> m_FilesInFolder = new List<RuleData>();
    /// <summary>
    /// These initial values match index 0 of the time frame and connections combo boxes.
    /// </summary>
    private int m_Days = -1;
    private int m_EventId = 5157;
    /// <summary>
    /// CanQuery is false while a worker is loading and is set back to true when the view that
    /// started the load is still shown on completion.
    /// </summary>
    private bool m_CanQuery = true;
    private string m_DeleteRuleText = Lang.Items["765"];
    private string m_DuplicateRuleText = Lang.Items["767"];
    private string m_ExportSelectedRulesText = Lang.Items["745"];
    private ScrollViewer m_ScrollViewer;
    /// <summary>
    /// A new timer is created on each ClickExtension call and disposed when a program is picked or
    /// the dialog is canceled.
    /// </summary>
    private Timer m_Timer;
    private BackgroundWorker m_WorkerRules;
    private BackgroundWorker m_WorkerLog;
    private BackgroundWorker m_WorkerFiles;
    private int m_Direction;
    private bool m_CanRequest;
    private bool m_AllowRule;
    private bool m_BlockRule;
    private bool m_EnableRule;
    private bool m_DisableRule;
    private bool m_DeleteRule;
    private bool m_PropertiesRule;
    private bool m_DuplicateRule;
    private bool m_AllowedConnections;
    private bool m_BlockedConnections;
    /// <summary>
    /// Rules with exactly these two names are left out of toggling, deletion, duplication, export
    /// and modification, and selecting them disables most actions.
    /// </summary>
    private const string CoreOut = "Core Networking - Block all outbound connections";
    private const string CoreIn = "Core Networking - Block all inbound connections";
    /// <summary>
    /// ProgramName doubles as the window title prefix and as one of the two rule groups shown by
    /// rules display index 3.
    /// </summary>
    private const string ProgramName = "Windows Firewall Control";
    /// <summary>
    /// The collections are readonly so the grids stay bound to the same instances; reloads replace
    /// their contents through Clear and Add.
    /// </summary>
    private readonly ObservableCollection<RuleData> m_RuleItems = new ObservableCollection<RuleData>();
    private readonly ObservableCollection<RuleData> m_LogItems = new ObservableCollection<RuleData>();
    private readonly ObservableCollection<RuleData> m_FoundItems = new ObservableCollection<RuleData>();
    /// <summary>
    /// This is the root folder the files scan starts from; BrowseButtonClick replaces it.
    /// </summary>
    private string m_FolderPath = @"C:\Program Files";

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the DeleteRuleText value.
    /// </summary>
    public string DeleteRuleText
    {
      // The three text properties below gain a "(count)" suffix when several rules are selected;
      // RulesGridSelectionChanged sets them.
      get { return m_DeleteRuleText; }
      set
      {
        m_DeleteRuleText = value;
        OnPropertyChanged("DeleteRuleText");
      }
    }

    /// <summary>
    /// Gets or sets the DuplicateRuleText value.
    /// </summary>
    public string DuplicateRuleText
    {
      get { return m_DuplicateRuleText; }
      set
      {
        m_DuplicateRuleText = value;
        OnPropertyChanged("DuplicateRuleText");
      }
    }

    /// <summary>
    /// Gets or sets the ExportSelectedRulesText value.
    /// </summary>
    public string ExportSelectedRulesText
    {
      get { return m_ExportSelectedRulesText; }
      set
      {
        m_ExportSelectedRulesText = value;
        OnPropertyChanged("ExportSelectedRulesText");
      }
    }

    /// <summary>
    /// Gets or sets the CanQuery value.
    /// </summary>
    public bool CanQuery
    {
      // False while a worker is loading, which greys out query controls bound to it; SetActiveView
      // and the Completed handler set it back.
      get { return m_CanQuery; }
      set
      {
        m_CanQuery = value;
        OnPropertyChanged("CanQuery");
      }
    }

    /// <summary>
    /// Gets or sets the CanRequest value.
    /// </summary>
    public bool CanRequest
    {
      // True when the shown grid has a selection. It gates the per-row actions such as allowing or
      // blocking the selected program.
      get { return m_CanRequest; }
      set
      {
        m_CanRequest = value;
        OnPropertyChanged("CanRequest");
      }
    }

    /// <summary>
    /// Gets or sets the AllowRule value.
    /// </summary>
    public bool AllowRule
    {
      // AllowRule and the five flags below are computed by RulesGridSelectionChanged from the
      // selected rules' actions, states and names.
      get { return m_AllowRule; }
      set
      {
        m_AllowRule = value;
        OnPropertyChanged("AllowRule");
      }
    }

    /// <summary>
    /// Gets or sets the BlockRule value.
    /// </summary>
    public bool BlockRule
    {
      get { return m_BlockRule; }
      set
      {
        m_BlockRule = value;
        OnPropertyChanged("BlockRule");
      }
    }

    /// <summary>
    /// Gets or sets the EnableRule value.
    /// </summary>
    public bool EnableRule
    {
      get { return m_EnableRule; }
      set
      {
        m_EnableRule = value;
        OnPropertyChanged("EnableRule");
      }
    }

    /// <summary>
    /// Gets or sets the DisableRule value.
    /// </summary>
    public bool DisableRule
    {
      get { return m_DisableRule; }
      set
      {
        m_DisableRule = value;
        OnPropertyChanged("DisableRule");
      }
    }

    /// <summary>
    /// Gets or sets the DeleteRule value.
    /// </summary>
    public bool DeleteRule
    {
      get { return m_DeleteRule; }
      set
      {
        m_DeleteRule = value;
        OnPropertyChanged("DeleteRule");
      }
    }

    /// <summary>
    /// Gets or sets the Properties value.
    /// </summary>
    public bool PropertiesRule
    {
      get { return m_PropertiesRule; }
      set
      {
        m_PropertiesRule = value;
        OnPropertyChanged("PropertiesRule");
      }
    }

    /// <summary>
    /// Gets or sets the DuplicateRule value.
    /// </summary>
    public bool DuplicateRule
    {
      get { return m_DuplicateRule; }
      set
      {
        m_DuplicateRule = value;
        OnPropertyChanged("DuplicateRule");
      }
    }

    /// <summary>
    /// Gets the RuleItems list.
    /// </summary>
    public ObservableCollection<RuleData> RuleItems
    {
      get { return m_RuleItems; }
    }

    /// <summary>
    /// Gets the LogItems list.
    /// </summary>
    public ObservableCollection<RuleData> LogItems
    {
      get { return m_LogItems; }
    }

    /// <summary>
    /// Gets the FoundItems list.
    /// </summary>
    public ObservableCollection<RuleData> FoundItems
    {
      get { return m_FoundItems; }
    }

    /// <summary>
    /// Gets or sets the new created rule data.
    /// </summary>
    public RuleData NewCreatedRuleData { get; set; }
    
    /// <summary>
    /// Gets or sets the FolderPath value.
    /// </summary>
    public string FolderPath
    {
      // FolderPath is bound to the folder box and read by the files scan on the worker thread.
      get
      {
        return m_FolderPath;
      }
      set
      {
        // The change notice is raised only when the path actually differs.
        if (m_FolderPath != value)
        {
          m_FolderPath = value;
          OnPropertyChanged("FolderPath");
        }
      }
    }

    /// <summary>
    /// Gets or sets the AllowedConnections value.
    /// </summary>
    public bool AllowedConnections
    {
      get { return m_AllowedConnections; }
      set
      {
        // SetLog runs after the notice so Manager.Instance.Log always follows both check boxes.
        m_AllowedConnections = value;
        OnPropertyChanged("AllowedConnections");
        SetLog();
      }
    }

    /// <summary>
    /// Gets or sets the BlockedConnections value.
    /// </summary>
    public bool BlockedConnections
    {
      get { return m_BlockedConnections; }
      set
      {
        // Unchecking blocked connections while the program is activated and notifications are not
        // disabled first asks for confirmation. If it is declined, the method returns before the
        // field changes, so the stored value stays true.
        if (!value && Manager.Instance.IsActivated && Manager.Instance.NotificationLevel != NotificationLevel.Disabled)
        {
          Manager.Instance.Response = false;
          ActionDialog actionDialog = new ActionDialog(DialogAction.DisableNotifications) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
          actionDialog.ShowDialog();
      
          // On confirmation the field is cleared, and SetLog then disables notifications because
          // blocked connections are no longer logged.
          if (actionDialog.Action)
          {
            Manager.Instance.Response = false;
          }
          else
          {
            return;
          }
        }
      
        m_BlockedConnections = value;
        OnPropertyChanged("BlockedConnections");
        SetLog();
      }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Called when the ManageRulesView Window becomes visible.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      // The saved placement is restored once the window handle exists, and the window takes the
      // colour held by the manager.
      base.OnSourceInitialized(e);
      WindowPlacement.RestorePosition(this, RegValue.PlacementRulesPanel);
      Color = Manager.Instance.Color;
    }

    /// <summary>
    /// Called when ManageRulesView is closed.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      // Unsubscribe to callbacks
      ProxyClient.CallbackRefresh -= RefreshRulesCallback;

      // Unsubscribe to events
      ViewComboBox.SelectionChanged -= ViewComboBoxSelectionChanged;
      // The UI handlers are removed so combo box changes made during teardown start no queries.
      RulesDisplayComboBox.SelectionChanged -= RulesDisplayComboBoxSelectionChanged;
      RulesFilterComboBox.SelectionChanged -= RulesFilterComboBoxSelectionChanged;
      LogConnectionsComboBox.SelectionChanged -= LogConnectionsComboBoxSelectionChanged;

      // Detaching the worker handlers means a worker that finishes after the window closes does
      // not touch its controls.
      if (!ReferenceEquals(WorkerRules, null))
      {
        m_WorkerRules.DoWork -= BackgroundWorkerDoWork;
        m_WorkerRules.RunWorkerCompleted -= BackgroundWorkerCompleted;
      }

      if (!ReferenceEquals(WorkerLog, null))
      {
        m_WorkerLog.DoWork -= BackgroundWorkerDoWork;
        m_WorkerLog.RunWorkerCompleted -= BackgroundWorkerCompleted;
      }

      if (!ReferenceEquals(WorkerFiles, null))
      {
        m_WorkerFiles.DoWork -= BackgroundWorkerDoWork;
        m_WorkerFiles.RunWorkerCompleted -= BackgroundWorkerCompleted;
      }

      // Emptying the bound collections releases the loaded rows before the window goes away.
      RuleItems.Clear();
      LogItems.Clear();
      FoundItems.Clear();

      // The settings are written as invariant strings, which is the form the constructor reads
      // back with Convert.ToInt32.
      WindowPlacement.SavePosition(this, RegValue.PlacementRulesPanel);
      RegistryServices.SetValue(RegValue.RulesDisplay, RulesDisplayComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
      RegistryServices.SetValue(RegValue.RulesFilter, RulesFilterComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
      RegistryServices.SetValue(RegValue.LogConnections, LogConnectionsComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
      RegistryServices.SetValue(RegValue.LogDirection, LogDirectionComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
      RegistryServices.SetValue(RegValue.LogTimeFrame, LogTimeFrameComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
      // SaveColumnsVisibility drops the sort-reset flag, so the rules string keeps its 15
      // characters.
      RegistryServices.SetValue(RegValue.RulesColumnsVisibility, SaveColumnsVisibility(m_RulesColumnsVisibility));
      RegistryServices.SetValue(RegValue.RulesColumnsOrder, SaveColumnsOrder(RulesGrid));
      RegistryServices.SetValue(RegValue.RulesColumnsSize, SaveColumnsSize(RulesGrid));
      RegistryServices.SetValue(RegValue.LogColumnsVisibility, SaveColumnsVisibility(m_LogColumnsVisibility));
      // SaveColumnsOrder returns null when any log column has no display index. In that case
      // neither order nor width is written for LogGrid, and the earlier registry values stay.
      string columns = SaveColumnsOrder(LogGrid);

      if (SaveColumnsOrder(LogGrid) != null)
      {
        RegistryServices.SetValue(RegValue.LogColumnsOrder, columns);
        RegistryServices.SetValue(RegValue.LogColumnsSize, SaveColumnsSize(LogGrid));
      }

      base.OnClosing(e);
    }

    /// <summary>
    /// Called when user press a key.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Escape closes the window. F5 reloads whichever view ViewComboBox shows, and each refresh
      // method ignores the key while its worker is busy.
      if (e.Key == Key.Escape)
      {
        Close();
      }

      if (e.Key == Key.F5)
      {
        switch (ViewComboBox.SelectedIndex)
        {
          case 0:
            RefreshRulesList();
            break;
          case 1:
            RefreshLogList();
            break;
          case 2:
            RefreshFilesList();
            break;
        }
      }

      base.OnKeyDown(e);
    }

    #endregion

    #region Private BackgroundWorker Methods

    /// <summary>
    /// Retrieve rules from the Service.
    /// </summary>
    private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
    {
      // This runs on a worker thread. The three checks are independent, but each call carries one
      // task value, so only one branch runs. Results go into shared fields that Completed reads
      // after DoWork returns.
      if (e.Argument.Equals(BackgroundWorkerTask.GetRules))
      {
        // The service returns its own rule type, and CopyRule turns it into the Proxy.RuleData
        // list the grid binds to.
        m_RulesFromService = CopyRule<List<RuleData>>(Manager.Instance.ProxyClient.GetRules());
        e.Result = TaskResult.RulesLoaded;
      }

      if (e.Argument.Equals(BackgroundWorkerTask.GetLog))
      {
        // The time frame, direction and event id are read when the work starts; combo box changes
        // during a running query trigger no new query, because RefreshLogList skips while the
        // worker is busy.
        m_LogItemsFromService = CopyRule<List<RuleData>>(Manager.Instance.ProxyClient.GetLogConnections(m_Days, m_Direction, m_EventId));
        e.Result = TaskResult.LogLoaded;
      }

      if (e.Argument.Equals(BackgroundWorkerTask.GetFiles))
      {
        // Search yields matching files lazily, so rows are built as the folder tree is walked.
        // Each row is named by the file description or the file name, and the protocol is stored
        // as the text "256".
        foreach (string file in Search(FolderPath, "*.exe"))
        {
          m_FilesInFolder.Add(new RuleData { Name = GetFileName(file), Program = file, Protocol = "256" });
        }

        e.Result = TaskResult.FilesLoaded;
      }
    }

    /// <summary>
    /// Worker completed method.
    /// </summary>
    private void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Completed runs on the UI thread, so it can touch the grids and the bound collections
      // directly.
      if (e.Result.Equals(TaskResult.RulesLoaded))
      {
        // The rules are filtered by two indices. Display 0 shows all rules, 1 shows Direction
        // "In", 2 shows "Out", and 3 shows rules in group ProgramName or "Temporary Rules". Filter
        // 0 shows any state, 1 shows Enabled "Yes" and 2 shows "No". For example, display 2 with
        // filter 1 keeps only enabled outbound rules. Any other index adds nothing.
        int display = RulesDisplayComboBox.SelectedIndex;
        int type = RulesFilterComboBox.SelectedIndex;

        // The list is cleared even when the service returned null, so the count then shows 0.
        RuleItems.Clear();

        if (m_RulesFromService != null)
        {
          switch (display)
          {
            case 0:
              if (type == 0)
              {
                m_RulesFromService.ForEach(x => RuleItems.Add(x));
              }

              if (type == 1)
              {
                (from x in m_RulesFromService where x.Enabled == "Yes" select x).ToList().ForEach(x => RuleItems.Add(x));
              }

              if (type == 2)
              {
                (from x in m_RulesFromService where x.Enabled == "No" select x).ToList().ForEach(x => RuleItems.Add(x));
              }

              break;
            case 1:
              if (type == 0)
              {
                (from x in m_RulesFromService where x.Direction == "In" select x).ToList().ForEach(x => RuleItems.Add(x));
              }

              if (type == 1)
              {
                (from x in m_RulesFromService where x.Direction == "In" && x.Enabled == "Yes" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              if (type == 2)
              {
                (from x in m_RulesFromService where x.Direction == "In" && x.Enabled == "No" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              break;
            case 2:
              if (type == 0)
              {
                (from x in m_RulesFromService where x.Direction == "Out" select x).ToList().ForEach(x => RuleItems.Add(x));
              }

              if (type == 1)
              {
                (from x in m_RulesFromService where x.Direction == "Out" && x.Enabled == "Yes" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              if (type == 2)
              {
                (from x in m_RulesFromService where x.Direction == "Out" && x.Enabled == "No" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              break;
            case 3:
              if (type == 0)
              {
                (from x in m_RulesFromService where x.Group == ProgramName || x.Group == "Temporary Rules" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              if (type == 1)
              {
                (from x in m_RulesFromService where (x.Group == ProgramName || x.Group == "Temporary Rules") && x.Enabled == "Yes" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              if (type == 2)
              {
                (from x in m_RulesFromService where (x.Group == ProgramName || x.Group == "Temporary Rules") && x.Enabled == "No" select x).ToList().
                  ForEach(x => RuleItems.Add(x));
              }

              break;
          }

          // The buffer is emptied once copied, so the next load starts from nothing.
          m_RulesFromService.Clear();
        }

        // The count is updated whether or not the rules view is still shown.
        RuleCount.Text = RuleItems.Count.ToString(CultureInfo.InvariantCulture);

        // The busy indicators are reset, and the loaded grid becomes the selected one, only if
        // this result's view is still shown, so a query running for the visible view keeps its
        // spinner and the actions keep to the shown grid.
        if (ViewComboBox.SelectedIndex == 0)
        {
          LoadingAnimation.Visibility = Visibility.Hidden;
          Status.Text = m_Idle;
          CanQuery = true;
          SelectedDataGrid = RulesGrid;
        }
      }

      if (e.Result.Equals(TaskResult.LogLoaded))
      {
        // Log rows are added unfiltered, because the time frame, direction and event id were
        // already applied by the query.
        LogItems.Clear();

        if (m_LogItemsFromService != null)
        {
          m_LogItemsFromService.ForEach(x => LogItems.Add(x));
          m_LogItemsFromService.Clear();
        }

        LogCount.Text = LogItems.Count.ToString(CultureInfo.InvariantCulture);
        
        if (ViewComboBox.SelectedIndex == 1)
        {
          LoadingAnimation.Visibility = Visibility.Hidden;
          Status.Text = m_Idle;
          CanQuery = true;
          SelectedDataGrid = LogGrid;
        }
      }

      if (e.Result.Equals(TaskResult.FilesLoaded))
      {
        // The scan's rows replace the previous file list completely.
        FoundItems.Clear();

        if (m_FilesInFolder != null)
        {
          m_FilesInFolder.ForEach(x => FoundItems.Add(x));
          m_FilesInFolder.Clear();
        }

        FilesCount.Text = FoundItems.Count.ToString(CultureInfo.InvariantCulture);
      
      if (ViewComboBox.SelectedIndex == 2)
        {
          LoadingAnimation.Visibility = Visibility.Hidden;
          Status.Text = m_Idle;
          CanQuery = true;
          SelectedDataGrid = FilesGrid;
        }
      }
    }

    #endregion

    #region Private GUI Event Methods

    /// <summary>
    /// Handles the Click event on the RefreshRules button.
    /// </summary>
    private void RefreshButton(object sender, RoutedEventArgs e)
    {
      // The button's Tag text picks the view to reload. The refresh methods themselves skip the
      // request while their worker is busy.
      var button = sender as Button;

      if (button == null)
      {
        return;
      }

      switch (button.Tag.ToString())
      {
        case "Rules":
          RefreshRulesList();
          break;
        case "Log":
          RefreshLogList();
          break;
        case "Files":
          RefreshFilesList();
          break;
      }
    }

    /// <summary>
    /// Handles the Click event on the Find Invalid Rules button.
    /// </summary>
    private void FindInvalidRules(object sender, RoutedEventArgs e)
    {
      // The search text is emptied first. The scan then keeps rules whose Program is non-empty, is
      // not "system" in any letter case, and names no existing file.
      SearchBox.Text = string.Empty;
      // ToList takes a copy before RuleItems is cleared; the query reads m_RuleItems, the same
      // collection, and would see nothing after the clear. Only rules already shown under the
      // current display and filter are checked.
      var list = (from x in m_RuleItems where !string.IsNullOrEmpty(x.Program) && !File.Exists(x.Program) && !x.Program.Equals("system", StringComparison.InvariantCultureIgnoreCase) select x).ToList();

      RuleItems.Clear();

      // Each found rule is selected as it is added, so Delete can remove them all at once.
      foreach (var item in list)
      {
        RuleItems.Add(item);
        RulesGrid.SelectedItems.Add(item);
      }
      
      // These flags are set after the loop so they end false whatever selection handling set while
      // items were being selected.
      AllowRule = false;
      BlockRule = false;
      EnableRule = false;
      DisableRule = false;
      RuleCount.Text = RuleItems.Count.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Handles the KeyUp event on the SearchBox control.
    /// </summary>
    private void SearchBox_OnKeyUp(object sender, KeyEventArgs e)
    {
      // The predicate is set on the default view of RuleItems on every key release, which makes
      // the view filter again with the current text. The count is then read from the grid, which
      // reflects the filtered rows.
      var defaultView = CollectionViewSource.GetDefaultView(RuleItems);
      if (defaultView != null)
      {
        defaultView.Filter = FilterPredicate;
      }
      
      RuleCount.Text = RulesGrid.Items.Count.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Handles the click event on the SearchBox clear button.
    /// </summary>
    private void SearchBoxClearClick(object sender, RoutedEventArgs e)
    {
      // When there is search text, this reloads the rules; RefreshRulesList empties the box first.
      // With an empty box, the predicate left on the view matches every rule that has a name.
      if (!string.IsNullOrEmpty(SearchBox.Text))
      {
        RefreshRulesList();
      }
    }

    /// <summary>
    /// Called when the Predicate is applied to the list.
    /// </summary>
    private bool FilterPredicate(object item)
    {
      // Matching ignores letter case through ToUpperInvariant and looks at Program or Name; when
      // Program is null only Name is checked. For example, the text "tool" matches a rule whose
      // program is "C:\Apps\mytool.exe" whatever its name is.
      var rule = item as RuleData;

      return rule != null && (rule.Program != null ? (rule.Program.ToUpperInvariant().Contains(SearchBox.Text.ToUpperInvariant()) || rule.Name.ToUpperInvariant().Contains(SearchBox.Text.ToUpperInvariant())) : rule.Name.ToUpperInvariant().Contains(SearchBox.Text.ToUpperInvariant()));
    }

    /// <summary>
    /// Handles the Refresh Rules methods.
    /// </summary>
    public void RefreshRulesList()
    {
      // Public so other windows can request a reload. It does nothing unless the rules view is
      // shown, so service callbacks arriving while another view is shown are dropped.
      if (ViewComboBox.SelectedIndex != 0)
      {
        return;
      }

      // The search box is cleared even when a load is already running and the request is dropped.
      SearchBox.Text = string.Empty;
      
      if (WorkerRules.IsBusy)
      {
        return;
      }

      CanQuery = false;
      CanRequest = false;
      LoadingAnimation.Visibility = Visibility.Visible;
      LoadingText.Text = string.Empty;
      WorkerRules.RunWorkerAsync(BackgroundWorkerTask.GetRules);
    }

    /// <summary>
    /// Handles the Refresh Rules methods.
    /// </summary>
    private void RefreshRulesCallback(int input)
    {
      // The service callback may arrive on another thread, so the reload is marshalled
      // synchronously to the UI thread. The integer argument is not used.
      Application.Current.Dispatcher.Invoke(new Action(RefreshRulesList));
    }

    /// <summary>
    /// Toggles the action or the state of the selected rules.
    /// </summary>
    private void ToggleRule(object sender, RoutedEventArgs e)
    {
      // The Tag of the Button or MenuItem selects the change: 1 sets Allow, 2 sets Block, 3
      // enables and 4 disables. Any other sender type returns at once, and any other tag changes
      // nothing.
      int value;
      var button = sender as Button;

      if (!ReferenceEquals(button, null))
      {
        value = Convert.ToInt32(button.Tag);
      }
      else
      {
        var menuItem = sender as MenuItem;

        if (ReferenceEquals(menuItem, null))
        {
          return;
        }

        value = Convert.ToInt32(menuItem.Tag);
      }

      // The two core networking rules are skipped. ToList takes a copy so the selection can change
      // while the loop runs.
      var rules = RulesGrid.SelectedItems.Cast<RuleData>().Where(rule => rule.Name != CoreOut && rule.Name != CoreIn).ToList();

      foreach (var rule in rules)
      {
        switch (value)
        {
          case 1:
            // The row object in the grid is changed before the service call, so the grid shows the
            // new value at once. If the service reports failure, a full reload replaces the row
            // with the service's state; repeated failures start only one reload because
            // RefreshRulesList skips while busy.
            rule.Action = "Allow";

            if (!Manager.Instance.ProxyClient.ToggleRule(CopyRule<Data.RuleData>(rule)))
            {
              RefreshRulesList();
            }

            break;
          case 2:
            rule.Action = "Block";

            if (!Manager.Instance.ProxyClient.ToggleRule(CopyRule<Data.RuleData>(rule)))
            {
              RefreshRulesList();
            }

            break;
          case 3:
            rule.Enabled = "Yes";

            if (!Manager.Instance.ProxyClient.ToggleRule(CopyRule<Data.RuleData>(rule)))
            {
              RefreshRulesList();
            }

            break;
          case 4:
            rule.Enabled = "No";

            if (!Manager.Instance.ProxyClient.ToggleRule(CopyRule<Data.RuleData>(rule)))
            {
              RefreshRulesList();
            }

            break;
        }
      }

      // The selection handler does not read its arguments, so calling it with nulls recomputes the
      // buttons from the rules just changed.
      RulesGridSelectionChanged(null, null);
    }

    /// <summary>
    /// Handles the Modify Rule click.
    /// </summary>
    private void ModifyRule(object sender, RoutedEventArgs e)
    {
      // SelectedItem is the first selected row or null. The copy sent to the properties window is
      // a separate object, so edits there do not change the grid row.
      var ruleData = (RuleData)RulesGrid.SelectedItem;

      if (ruleData == null || ruleData.Name == CoreOut || ruleData.Name == CoreIn)
      {
        return;
      }

      Manager.Instance.ViewManager.OpenProperties(CopyRule<Data.RuleData>(ruleData), ViewPurpose.Modify);
    }

    /// <summary>
    /// Handles the Delete Rule click.
    /// </summary>
    private void DeleteSelectedRule(object sender, RoutedEventArgs e)
    {
      // Rules are deleted one by one, and a row leaves the grid only after the service confirms
      // it. On the first failure the list is reloaded and the loop stops, so rules deleted earlier
      // stay deleted.
      List<RuleData> rules = RulesGrid.SelectedItems.Cast<RuleData>().Where(rule => rule.Name != CoreOut && rule.Name != CoreIn).ToList();

      foreach (RuleData rule in rules)
      {
        if (Manager.Instance.ProxyClient.DeleteRule(CopyRule<Data.RuleData>(rule)))
        {
          RuleItems.Remove(rule);
        }
        else
        {
          RefreshRulesList();
          return;
        }
      }

      // The buttons and the count are recomputed only when every delete succeeded; after a failure
      // the reload sets them instead.
      RulesGridSelectionChanged(null, null);
      RuleCount.Text = RuleItems.Count.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Handles the Duplicate Rule click.
    /// </summary>
    private void CreateDuplicateRule(object sender, RoutedEventArgs e)
    {
      // The selection is captured on the UI thread before the worker starts, since the worker
      // thread cannot read the grid.
      List<RuleData> rulesToDuplicate = RulesGrid.SelectedItems.Cast<RuleData>().Where(rule => rule.Name != CoreOut && rule.Name != CoreIn).ToList();

      var worker = new BackgroundWorker();
      worker.DoWork += (s, args) =>
        {
          foreach (RuleData rule in rulesToDuplicate)
          {
            // Each copy is flagged as a duplicate before it is sent. The results of CreateRule are
            // not checked; the reload on completion shows whatever the service now holds.
            var duplicate = CopyRule<Data.RuleData>(rule);
            duplicate.IsDuplicate = true;
            Manager.Instance.ProxyClient.CreateRule(duplicate);
          }
        };
      worker.RunWorkerCompleted += (s, args) => RefreshRulesList();
      worker.RunWorkerAsync();
    }

    /// <summary>
    /// Handles the ExportSelectedRules click.
    /// </summary>
    private void ExportSelectedRules(object sender, RoutedEventArgs e)
    {
      try
      {
        string fileToExport = string.Empty;
        // The save dialog opens in the last policy folder from the registry, or in C:\ when that
        // value is empty or the folder no longer exists.
        string partialPath = RegistryServices.GetValue(RegValue.UserLastPolicyPath);

        partialPath = !string.IsNullOrWhiteSpace(partialPath) && Directory.Exists(partialPath) ? partialPath : @"C:\";

        // The default file name is built from the current day, month and year, without zero
        // padding.
        var saveFileDialog = new SaveFileDialog {
                                DefaultExt = "wpw",
                                Filter = "Partial Policy Files|*.wpw",
                                InitialDirectory = partialPath,
                                Title = Lang.Items["417"],
                                FileName = string.Format("Partial policy {0}.{1}.{2}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year)
                              };

        if (saveFileDialog.ShowDialog() == true)
        {
          fileToExport = saveFileDialog.FileName;
        }

        // Canceling the dialog leaves the path empty, and then nothing is exported.
        if (fileToExport != string.Empty)
        {
          var operationSucceded = false;
          // The rules are captured before the worker starts, with the core networking rules left
          // out.
          var selectedRules = RulesGrid.SelectedItems.Cast<RuleData>().Where(rule => rule.Name != CoreOut && rule.Name != CoreIn).ToList();

          var worker = new BackgroundWorker();
          // The worker writes its result into the captured variable, which the completion handler
          // reads after the work ends.
          worker.DoWork += (s, args) => operationSucceded = Manager.Instance.ProxyClient.ExportPartialPolicy(CopyRule<List<Data.RuleData>>(selectedRules), fileToExport);
          worker.RunWorkerCompleted += (s, args) => {
                                         // A worker exception is logged with id 222, and the
                                         // success dialog is shown only when the service reported
                                         // success.
                                         if (args.Error != null)
                                         {
                                           EventLog.WriteEntry("WFC", string.Format("ExportSelectedRules failed!\n{0}", args.Error.Message), EventLogEntryType.Error, 222);
                                         }

                                         if (operationSucceded)
                                         {
                                           Application.Current.Dispatcher.Invoke(new Action(() => {
                                                                                   var resultDialog = new ResultDialog(ResultType.PolicyPartialExported, this, fileToExport);
                                                                                   resultDialog.ShowDialog();
                                                                                 }));
                                         }
                                       };
          worker.RunWorkerAsync();
        }
      }
      catch (Exception ex)
      {
        // This catch covers failures while reading the registry or showing the save dialog; errors
        // inside the worker arrive through args.Error instead.
        EventLog.WriteEntry("WFC", string.Format("ExportSelectedRules failed!\n{0}", ex.Message), EventLogEntryType.Error, 222);
      }
    }

    /// <summary>
    /// Called when the user changes the selection in the RulesGrid.
    /// </summary>
    private void RulesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The counters are reset on each selection change. m_BlockCount counts every rule that is
      // not Allow, and m_DisabledCount every rule that is not enabled.
      m_SelectedCount = 0;
      m_AllowCount = 0;
      m_BlockCount = 0;
      m_EnabledCount = 0;
      m_DisabledCount = 0;

      int count = RulesGrid.SelectedItems.Count;

      // With no selection every action is off. With one rule the buttons follow that rule's state.
      // With two or more, the counts decide.
      switch (count)
      {
        case 0:
          DeleteRuleText = Lang.Items["765"];
          AllowRule = false;
          BlockRule = false;
          EnableRule = false;
          DisableRule = false;
          DeleteRule = false;
          PropertiesRule = false;
          DuplicateRule = false;

          break;
        case 1:
          DeleteRuleText = Lang.Items["765"];
          DuplicateRuleText = Lang.Items["767"];
          ExportSelectedRulesText = Lang.Items["745"];

          var ruleData = (RuleData)RulesGrid.SelectedItem;

          // For a single core networking rule every rule action is disabled.
          if (ruleData.Name == CoreOut || ruleData.Name == CoreIn)
          {
            AllowRule = false;
            BlockRule = false;
            EnableRule = false;
            DisableRule = false;
            DeleteRule = false;
            PropertiesRule = false;
            DuplicateRule = false;
          }
          else
          {
            // Only the opposite action is offered: an Allow rule enables Block, and any other
            // action enables Allow. Enable and disable work the same way through Enabled.
            if (ruleData.Action == "Allow")
            {
              AllowRule = false;
              BlockRule = true;
            }
            else
            {
              AllowRule = true;
              BlockRule = false;
            }

            if (ruleData.Enabled == "Yes")
            {
              EnableRule = false;
              DisableRule = true;
            }
            else
            {
              EnableRule = true;
              DisableRule = false;
            }

            DeleteRule = true;
            PropertiesRule = true;
            DuplicateRule = true;
          }

          break;
        default:
          // Every selected rule is counted by action and state so the buttons can offer only the
          // changes that apply to some of them.
          m_SelectedCount = RulesGrid.SelectedItems.Count;
      
          foreach (RuleData rule in RulesGrid.SelectedItems)
          {
            // A core networking rule anywhere in a multiple selection ends the loop at once. Only
            // Delete stays enabled, and the texts show the selection count.
            if (rule.Name == CoreOut || rule.Name == CoreIn)
            {
              if (RulesGrid.SelectedItems.Count == 1)
              {
                DeleteRuleText = Lang.Items["765"];
                DuplicateRuleText = Lang.Items["767"];
                ExportSelectedRulesText = Lang.Items["745"];
              }
              else
              {
                DeleteRuleText = string.Format("{0} ({1})", Lang.Items["765"], m_SelectedCount);
                DuplicateRuleText = string.Format("{0} ({1})", Lang.Items["767"], m_SelectedCount);
                ExportSelectedRulesText = string.Format("{0} ({1})", Lang.Items["745"], m_SelectedCount);
              }


              AllowRule = false;
              BlockRule = false;
              EnableRule = false;
              DisableRule = false;
              DeleteRule = true;
              PropertiesRule = false;
              DuplicateRule = false;

              return;
            }

            if (rule.Action == "Allow")
            {
              m_AllowCount++;
            }
            else
            {
              m_BlockCount++;
            }

            if (rule.Enabled == "Yes")
            {
              m_EnabledCount++;
            }
            else
            {
              m_DisabledCount++;
            }
          }

          // For example, three rules with two Allow and one Block enable both Allow and Block,
          // while three Allow rules enable only Block.
          if (m_SelectedCount == m_AllowCount)
          {
            AllowRule = false;
            BlockRule = true;
          }
          else if (m_SelectedCount == m_BlockCount)
          {
            AllowRule = true;
            BlockRule = false;
          }
          else
          {
            AllowRule = true;
            BlockRule = true;
          }

          if (m_SelectedCount == m_EnabledCount)
          {
            EnableRule = false;
            DisableRule = true;
          }
          else if (m_SelectedCount == m_DisabledCount)
          {
            EnableRule = true;
            DisableRule = false;
          }
          else
          {
            EnableRule = true;
            DisableRule = true;
          }

          // Properties is off for multiple selections, since the properties window edits one rule.
          DeleteRule = true;
          DeleteRuleText = string.Format("{0} ({1})", Lang.Items["765"], m_SelectedCount);
          DuplicateRuleText = string.Format("{0} ({1})", Lang.Items["767"], m_SelectedCount);
          ExportSelectedRulesText = string.Format("{0} ({1})", Lang.Items["745"], m_SelectedCount);
          PropertiesRule = false;
          break;
      }
    }

    /// <summary>
    /// Called when user double clicks on a cell.
    /// </summary>
    private void RulesGridPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // The walk goes up the visual tree from the clicked element until it reaches a cell or a
      // column header. Double clicks on headers or outside any cell open nothing.
      DependencyObject dep = (DependencyObject)e.OriginalSource;

      while (dep != null && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
      {
        dep = VisualTreeHelper.GetParent(dep);
      }

      if (dep == null)
      {
        return;
      }

      if (!(dep is DataGridCell))
      {
        return;
      }

      // Properties open only for exactly one selected rule that is not a core networking rule.
      if (RulesGrid.SelectedItems.Count != 1)
      {
        return;
      }

      var rule = RulesGrid.SelectedItem as RuleData;

      if (ReferenceEquals(rule, null))
      {
        return;
      }

      if (rule.Name == CoreOut || rule.Name == CoreIn)
      {
        return;
      }

      ModifyRule(null, null);
    }

    /// <summary>
    /// Called when user access key.
    /// </summary>
    private void RulesGridKeyUp(object sender, KeyEventArgs e)
    {
      // Return opens the properties window for a single selected rule. Delete sends the whole
      // selection to DeleteSelectedRule, which skips the core networking rules itself.
      switch (e.Key)
      {
        case Key.Return:
          if (RulesGrid.SelectedItems.Count == 1)
          {
            ModifyRule(null, null);
          }

          e.Handled = true;
          break;
        case Key.Delete:
          DeleteSelectedRule(null, null);
          break;
      }
    }

    /// <summary>
    /// Called when user press a key.
    /// </summary>
    private void RulesGridPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Return is marked handled on the way down so the grid does not act on it, and
      // RulesGridKeyUp then opens the properties instead.
      if (e.Key == Key.Return)
      {
        e.Handled = true;
      }

      // The grid's inner ScrollViewer is looked up again on every key press and stored in the
      // shared field.
      m_ScrollViewer = GetVisualChild<ScrollViewer>(RulesGrid);

      if (m_ScrollViewer == null)
      {
        return;
      }

      // Page Up and Page Down scroll by a page and are marked handled. Ctrl+Home and Ctrl+End
      // scroll to the ends but are not marked handled, so the grid also gets those keys.
      switch (e.Key)
      {
        case Key.PageUp:
          m_ScrollViewer.PageUp();
          e.Handled = true;
          break;
        case Key.PageDown:
          m_ScrollViewer.PageDown();
          e.Handled = true;
          break;
        case Key.Home:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
          {
            m_ScrollViewer.ScrollToTop();
          }

          break;
        case Key.End:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
          {
            m_ScrollViewer.ScrollToBottom();
          }

          break;
      }
    }

    /// <summary>
    /// Called when user double clicks on a cell.
    /// </summary>
    private void LogGridPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    // Search for an element of a certain type in the visual tree.
    private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
    {
      // The search is depth first over visual children in order and returns the first element of
      // type T, or null when none is found.
      var child = default(T);
      int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

      for (int i = 0; i < numVisuals; i++)
      {
        var visual = (Visual)VisualTreeHelper.GetChild(parent, i);
        child = visual as T;

        if (child == null)
        {
          child = GetVisualChild<T>(visual);
        }

        if (child != null)
        {
          break;
        }
      }

      return child;
    }

    /// <summary>
    /// Called when user changes the rules filter.
    /// </summary>
    private void RulesFilterComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // RefreshRulesList ignores the change unless the rules view is shown; the new filter then
      // applies when the view is shown again.
      RefreshRulesList();
    }

    /// <summary>
    /// Called when user changes the rules display.
    /// </summary>
    private void RulesDisplayComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      RefreshRulesList();
    }

    /// <summary>
    /// Called when user changes the ViewComboBox selection.
    /// </summary>
    private void ViewComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // After the view switch, CanRequest follows the selection of the grid that SetActiveView
      // just made current.
      var comboBox = sender as ComboBox;

      if (comboBox == null)
      {
        return;
      }

      switch (comboBox.SelectedIndex)
      {
        case 0:
          SetActiveView(ManageView.ManageRules);
          break;
        case 1:
          SetActiveView(ManageView.ConnectionsLog);
          break;
        case 2:
          SetActiveView(ManageView.NewRulesWizard);
          break;
      }

      CanRequest = !(SelectedDataGrid.SelectedItems.Count == 0);
    }

    /// <summary>
    /// Sets ManageView.
    /// </summary>
    private void SetActiveView(ManageView manageView)
    {
      // Each case shows one grid with its scroll viewer and hides the other two, then makes it the
      // current grid.
      switch (manageView)
      {
        case ManageView.ManageRules:
          Title = string.Format("{0} - {1}", ProgramName, Lang.Items["720"]);
          RulesGrid.Visibility = Visibility.Visible;
          RulesScrollViewer.Visibility = Visibility.Visible;
          LogGrid.Visibility = Visibility.Hidden;
          LogScrollViewer.Visibility = Visibility.Hidden;
          FilesGrid.Visibility = Visibility.Hidden;
          FilesScrollViewer.Visibility = Visibility.Hidden;

          // The rules view keeps the spinner while its worker is busy and otherwise re-enables
          // querying. RefreshRulesList below then reloads the rules every time this view is shown.
          if (WorkerRules.IsBusy)
          {
            LoadingText.Text = string.Empty;
            LoadingAnimation.Visibility = Visibility.Visible;
          }
          else
          {
            LoadingAnimation.Visibility = Visibility.Hidden;
            CanQuery = true;
          }
      
          SelectedDataGrid = RulesGrid;
          RefreshRulesList();
          break;
        case ManageView.ConnectionsLog:
          Title = string.Format("{0} - {1}", ProgramName, Lang.Items["721"]);
          RulesGrid.Visibility = Visibility.Hidden;
          RulesScrollViewer.Visibility = Visibility.Hidden;
          LogGrid.Visibility = Visibility.Visible;
          LogScrollViewer.Visibility = Visibility.Visible;
          FilesGrid.Visibility = Visibility.Hidden;
          FilesScrollViewer.Visibility = Visibility.Hidden;

          // The log view never loads on its own. While busy with no rows it shows item 793, and
          // when idle with no rows it keeps the animation area visible with item 792.
          if (WorkerLog.IsBusy)
          {
            LoadingText.Text = LogGrid.Items.Count == 0 ? Lang.Items["793"] : string.Empty;
            LoadingAnimation.Visibility = Visibility.Visible;
            Status.Text = m_Busy;
          }
          else if (LogGrid.Items.Count == 0)
          {
            LoadingText.Text = Lang.Items["792"];
            LoadingAnimation.Visibility = Visibility.Visible;
            Status.Text = m_Idle;
          }
          else
          {
            LoadingAnimation.Visibility = Visibility.Hidden;
            CanQuery = true;
            Status.Text = m_Idle;
          }

          SelectedDataGrid = LogGrid;
          break;
        case ManageView.NewRulesWizard:
          Title = string.Format("{0} - {1}", ProgramName, Lang.Items["722"]);
          RulesGrid.Visibility = Visibility.Hidden;
          RulesScrollViewer.Visibility = Visibility.Hidden;
          LogGrid.Visibility = Visibility.Hidden;
          LogScrollViewer.Visibility = Visibility.Hidden;
          FilesGrid.Visibility = Visibility.Visible;
          FilesScrollViewer.Visibility = Visibility.Visible;

          // The files view uses the same three loading states as the log view.
          if (WorkerFiles.IsBusy)
          {
            LoadingText.Text = FilesGrid.Items.Count == 0 ? Lang.Items["793"] : string.Empty;
            LoadingAnimation.Visibility = Visibility.Visible;
            Status.Text = m_Busy;
          }
          else if (FilesGrid.Items.Count == 0)
          {
            LoadingText.Text = Lang.Items["792"];
            LoadingAnimation.Visibility = Visibility.Visible;
            Status.Text = m_Idle;
          }
          else
          {
            LoadingAnimation.Visibility = Visibility.Hidden;
            CanQuery = true;
            Status.Text = m_Idle;
          }

          SelectedDataGrid = FilesGrid;
          break;
      }
    }

    /// <summary>
    /// Sets the selected log.
    /// </summary>
    private void SetLog()
    {
      // The two check boxes map to Manager.Instance.Log: both checked give All, neither gives
      // None, and one of them gives Allowed or Blocked. Notifications are disabled whenever
      // blocked connections are not logged.
      if (m_AllowedConnections && m_BlockedConnections)
      {
        Manager.Instance.Log = Log.All;
      }

      if (!m_AllowedConnections && !m_BlockedConnections)
      {
        Manager.Instance.Log = Log.None;
        DisableNotifications();
      }

      if (m_AllowedConnections && !m_BlockedConnections)
      {
        Manager.Instance.Log = Log.Allowed;
        DisableNotifications();
      }

      if (!m_AllowedConnections && m_BlockedConnections)
      {
        Manager.Instance.Log = Log.Blocked;
      }
    }

    /// <summary>
    /// Disables notifications.
    /// </summary>
    private void DisableNotifications()
    {
      // With the main panel open, the change goes through its notifications tab so the panel shows
      // it. Without the panel, the manager's level is set directly.
      if (Manager.Instance.ViewManager.MainPanel != null)
      {
        // Assumes that the notifications tab is at index 1 of the open main panel.
        var tabNotifications = (TabNotificationsViewModel)Manager.Instance.ViewManager.MainPanel.ListItems[1].Tab;
        tabNotifications.IsDisabled = true;
      }
      else
      {
        Manager.Instance.NotificationLevel = NotificationLevel.Disabled;
      }
    }

    /// <summary>
    /// Handles the Local Allow button click event.
    /// </summary>
    private void BrowseToAllow(object sender, RoutedEventArgs e)
    {
      // The action is stored before the shared browse flow runs, and BrowseExtension reads it when
      // the rules are created.
      m_TempAction = "Allow";
      BrowseExtension();
    }

    /// <summary>
    /// Handles the Local Block button click event.
    /// </summary>
    private void BrowseToBlock(object sender, RoutedEventArgs e)
    {
      m_TempAction = "Block";
      BrowseExtension();
    }

    /// <summary>
    /// Manage the Local buttons events.
    /// </summary>
    private void BrowseExtension()
    {
      // The window stays on top while the file dialog is open. Several files can be picked, and
      // each one becomes its own rule with the stored action.
      Topmost = true;
      string[] fileNames = null;
      var openFileDialog = new OpenFileDialog { DefaultExt = "exe", Multiselect = true, CheckFileExists = true, CheckPathExists = true, Filter = Manager.Instance.FileExtensions, Title = Lang.Items["021"] };
      bool? userClickedOk = openFileDialog.ShowDialog();
      
      // Process open file dialog box results
      if (userClickedOk == true)
      {
        // Get file name
        fileNames = openFileDialog.FileNames;
      }

      // Canceling leaves fileNames null; the stored action and Topmost are then reset without
      // creating anything.
      if (fileNames == null)
      {
        m_TempAction = string.Empty;
        Topmost = false;
        return;
      }

      CreateRule(fileNames.ToList(), m_TempAction);
      m_TempAction = string.Empty;
      Topmost = false;
    }

    /// <summary>
    /// Handles the Click to Allow button click event.
    /// </summary>
    private void ClickToAllow(object sender, RoutedEventArgs e)
    {
      m_TempAction = "Allow";
      ClickExtension();
    }

    /// <summary>
    /// Handles the Click to Block button click event.
    /// </summary>
    private void ClickToBlock(object sender, RoutedEventArgs e)
    {
      m_TempAction = "Block";
      ClickExtension();
    }

    /// <summary>
    /// Shows the user dialog to find the file to be allowed or blocked.
    /// </summary>
    private void ClickExtension()
    {
      // A timer polls every 2000 ms on a thread pool thread for the program whose window the user
      // activates. ShowDialog blocks until the UserDialog closes, either through
      // CallbackToCloseClickDialog or through cancel. The cancel handler is attached only while
      // the dialog is open.
      Topmost = true;
      m_Timer = new Timer { Interval = 2000 };
      m_Timer.Elapsed += TimerElapsed;
      m_Timer.Enabled = true;

      // The dialog gets 0 for Allow and 1 for any other action.
      var userDialog = new UserDialog(m_TempAction == "Allow" ? 0 : 1);
      UserDialog.CallbackCanceled += ClickCanceled;
      CallbackToCloseClickDialog = () => userDialog.Dispatcher.Invoke(userDialog.Close);
      userDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      userDialog.Owner = this;
      userDialog.ShowDialog();
      UserDialog.CallbackCanceled -= ClickCanceled;
      Topmost = false;
    }

    /// <summary>
    /// Called when timer has elapsed.
    /// </summary>
    private void TimerElapsed(object sender, EventArgs e)
    {
      // The process path of the active window counts only when its second character is ':' and it
      // is not this application's own path. For example, "C:\Apps\tool.exe" is taken, while an
      // empty path or this program's own window keeps the timer polling.
      int activeWindow = NativeMethodsWrapper.GetActiveWindow();
      string path = NativeMethodsWrapper.GetProcessPath((IntPtr)activeWindow).Trim();

      if (activeWindow > 0)
      {
        if (path.Length > 1 && path[1].ToString(CultureInfo.InvariantCulture) == ":" && string.Compare(path, App.ApplicationLocation, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
          // The timer is stopped first so a second tick does not pick the same program again while
          // the dialog closes and the rule is created.
          m_Timer.Enabled = false;

          if (CallbackToCloseClickDialog != null)
          {
            CallbackToCloseClickDialog();
          }

          if (path != string.Empty)
          {
            CreateRule(new List<string> { path }, m_TempAction);
            m_TempAction = string.Empty;

            if (m_Timer != null)
            {
              m_Timer.Enabled = false;
              m_Timer.Elapsed -= TimerElapsed;
              m_Timer.Dispose();
            }
          }
        }
      }
    }

    /// <summary>
    /// Called when a user cancels the operation.
    /// </summary>
    private void ClickCanceled()
    {
      // The timer is stopped, detached and released, and the field is cleared so a later
      // ClickExtension starts fresh.
      if (m_Timer != null)
      {
        m_Timer.Enabled = false;
        m_Timer.Elapsed -= TimerElapsed;
        m_Timer.Dispose();
        m_Timer = null;
      }

      Topmost = false;
    }

    // Import Policy
    private void ImportPolicy(object sender, RoutedEventArgs e)
    {
      // The policy operations below run in the manager, with this window passed in.
      Manager.Instance.ImportPolicy(this);
    }

    // Export Policy
    private void ExportPolicy(object sender, RoutedEventArgs e)
    {
      Manager.Instance.ExportPolicy(this);
    }

    // Restore Policy
    private void RestorePolicy(object sender, RoutedEventArgs e)
    {
      Manager.Instance.RestorePolicy(this);
    }

    // Restore Recommended Rules
    private void RestoreRecommendedRules(object sender, RoutedEventArgs e)
    {
      Manager.Instance.RestoreRecommendedRules(this);
    }

    /// <summary>
    /// Show/Hide columns.
    /// </summary>
    private void ColumnHeaderClick(object sender, RoutedEventArgs e)
    {
      // The sort-reset entry, matched by language item 795, clears every sort description on the
      // current grid's view and removes each column's sort arrow.
      var menuItem = sender as MenuItem;

      if (menuItem == null)
      {
        return;
      }

      if (menuItem.Header.ToString().Equals(Lang.Items["795"]))
      {
        var dataGridView = CollectionViewSource.GetDefaultView(SelectedDataGrid.ItemsSource);
        if (dataGridView != null && dataGridView.SortDescriptions.Count > 0)
        {
          dataGridView.SortDescriptions.Clear();

          foreach (DataGridColumn column in SelectedDataGrid.Columns)
          {
            column.SortDirection = null;
          }
        }

        return;
      }

      // The column is matched by comparing headers with ==, which on object values is a reference
      // comparison. The files view, index 2, has no entry here, so its menu changes nothing.
      DataGridColumn toggledColumn = null;

      switch (ViewComboBox.SelectedIndex)
      {
        case 0:
          toggledColumn = RulesGrid.Columns.FirstOrDefault(x => x.Header == menuItem.Header);
          break;
        case 1:
          toggledColumn = LogGrid.Columns.FirstOrDefault(x => x.Header == menuItem.Header);
          break;
      }

      if (toggledColumn == null)
      {
        return;
      }

      // A checked item means the column is visible. Clicking it hides the column and records '0',
      // clicking an unchecked item shows the column and records '1', and the item's check mark is
      // flipped to match.
      if (menuItem.IsChecked)
      {
        toggledColumn.Visibility = Visibility.Hidden;

        switch (ViewComboBox.SelectedIndex)
        {
          case 0:
            m_RulesColumnsVisibility[menuItem.Header.ToString()] = '0';
            break;
          case 1:
            m_LogColumnsVisibility[menuItem.Header.ToString()] = '0';
            break;
        }

        menuItem.IsChecked = false;
      }
      else
      {
        toggledColumn.Visibility = Visibility.Visible;
        
        switch (ViewComboBox.SelectedIndex)
        {
          case 0:
            m_RulesColumnsVisibility[menuItem.Header.ToString()] = '1';
            break;
          case 1:
            m_LogColumnsVisibility[menuItem.Header.ToString()] = '1';
            break;
        }
        
        menuItem.IsChecked = true;
      }
    }

    /// <summary>
    /// Populates the left context menu.
    /// </summary>
    private void ContextMenuOpened(object sender, RoutedEventArgs e)
    {
      // Each menu item is checked when its column's flag is '1'. Items flagged '0' are not
      // unchecked here, and the sort-reset entry is stored as '0', so it is never checked. Every
      // menu item header must be a key of the dictionary, because the indexer is used.
      var contextMenu = sender as ContextMenu;

      if (contextMenu == null)
      {
        return;
      }

      Dictionary<string, char> dictionary = null;

      switch (ViewComboBox.SelectedIndex)
      {
        case 0:
          dictionary = m_RulesColumnsVisibility;
          break;
        case 1:
          dictionary = m_LogColumnsVisibility;
          break;
      }

      if (dictionary == null)
      {
        return;
      }

      foreach (var menuItem in contextMenu.Items.OfType<MenuItem>().Where(menuItem => dictionary[menuItem.Header.ToString()] == '1'))
      {
        menuItem.IsChecked = true;
      }
    }

    /// <summary>
    /// Restores columns visibility.
    /// </summary>
    private void RestoreColumnsVisibility()
    {
      // Rules Columns
      string columns = RegistryServices.GetValue(RegValue.RulesColumnsVisibility) ?? "111011110111110";

      // The stored rules string must hold exactly 15 flags; for example, a stored "1110" is
      // replaced by the default, which hides the columns at positions 3, 8 and 14.
      if (columns.Length != 15)
      {
        columns = "111011110111110";
      }

      // The sort-reset entry must be added first so that SaveColumnsVisibility can strip it. The
      // entries after it follow the order of RulesGrid's columns, so columns[i] is the saved flag
      // of column i. '1' means visible and '0' means hidden.
      m_RulesColumnsVisibility.Add(Lang.Items["795"], '0');
      m_RulesColumnsVisibility.Add(Lang.Items["701"], columns[0]);
      m_RulesColumnsVisibility.Add(Lang.Items["702"], columns[1]);
      m_RulesColumnsVisibility.Add(Lang.Items["703"], columns[2]);
      m_RulesColumnsVisibility.Add(Lang.Items["714"], columns[3]);
      m_RulesColumnsVisibility.Add(Lang.Items["704"], columns[4]);
      m_RulesColumnsVisibility.Add(Lang.Items["705"], columns[5]);
      m_RulesColumnsVisibility.Add(Lang.Items["706"], columns[6]);
      m_RulesColumnsVisibility.Add(Lang.Items["707"], columns[7]);
      m_RulesColumnsVisibility.Add(Lang.Items["708"], columns[8]);
      m_RulesColumnsVisibility.Add(Lang.Items["709"], columns[9]);
      m_RulesColumnsVisibility.Add(Lang.Items["711"], columns[10]);

      m_RulesColumnsVisibility.Add(Lang.Items["710"], columns[11]);
      m_RulesColumnsVisibility.Add(Lang.Items["712"], columns[12]);
      m_RulesColumnsVisibility.Add(Lang.Items["713"], columns[13]);
      m_RulesColumnsVisibility.Add(Lang.Items["621"], columns[14]);

      // Columns are found by header text, and only the '0' flags act; visible columns keep their
      // XAML setting. The sort-reset entry matches no column and is skipped.
      foreach (var data in m_RulesColumnsVisibility)
      {
        DataGridColumn column = RulesGrid.Columns.FirstOrDefault(x => x.Header.ToString() == data.Key);

        if (column != null && data.Value == '0')
        {
          {
            column.Visibility = Visibility.Hidden;
          }
        }
      }

      // Log Columns
      columns = RegistryServices.GetValue(RegValue.LogColumnsVisibility) ?? "1111110111";

      // LogGrid has 10 columns, so the log flags string must have exactly 10 characters;
      // otherwise the default is used.
      if (columns.Length != 10)
      {
        columns = "1111110111";
      }

      m_LogColumnsVisibility.Add(Lang.Items["795"], '0');
      m_LogColumnsVisibility.Add(Lang.Items["715"], columns[0]);
      m_LogColumnsVisibility.Add(Lang.Items["700"], columns[1]);
      m_LogColumnsVisibility.Add(Lang.Items["701"], columns[2]);
      m_LogColumnsVisibility.Add(Lang.Items["703"], columns[3]);
      m_LogColumnsVisibility.Add(Lang.Items["707"], columns[4]);
      m_LogColumnsVisibility.Add(Lang.Items["709"], columns[5]);
      m_LogColumnsVisibility.Add(Lang.Items["708"], columns[6]);
      m_LogColumnsVisibility.Add(Lang.Items["711"], columns[7]);
      m_LogColumnsVisibility.Add(Lang.Items["710"], columns[8]);
      m_LogColumnsVisibility.Add(Lang.Items["712"], columns[9]);

      foreach (var data in m_LogColumnsVisibility)
      {
        DataGridColumn column = LogGrid.Columns.FirstOrDefault(x => x.Header.ToString() == data.Key);

        if (column != null && data.Value == '0')
        {
          {
            column.Visibility = Visibility.Hidden;
          }
        }
      }
    }

    /// <summary>
    /// Saves columns visibility.
    /// </summary>
    private static string SaveColumnsVisibility(Dictionary<string, char> dictionary)
    {
      // One character is appended per entry in the dictionary's enumeration order.
      var result = new StringBuilder();

      foreach (char col in dictionary.Values)
      {
        result.Append(col);
      }

      // Drops the first character, which belongs to the sort-reset entry that
      // RestoreColumnsVisibility adds first. This relies on the dictionary keeping insertion
      // order. That holds because entries are only added once and later updated through the
      // indexer, never removed. For example, 16 flags become the 15 stored for RulesGrid.
      return result.ToString().Substring(1);
    }

    /// <summary>
    /// Saves columns order.
    /// </summary>
    private static string SaveColumnsOrder(DataGrid dataGrid)
    {
      // Each column's display index is written in Columns order, followed by an apostrophe. For
      // three columns shown in the order third, first, second, the text is "2'0'1" after the
      // trailing apostrophe is cut. Any column with no display index yet makes the result null.
      var result = new StringBuilder();

      foreach (DataGridColumn column in dataGrid.Columns)
      {
        if (column.DisplayIndex == -1)
        {
          return null;
        }
      
        result.Append(column.DisplayIndex);
        result.Append('\'');
      }

      return result.ToString(0, result.Length - 1);
    }

    /// <summary>
    /// Restores columns order.
    /// </summary>
    private static void RestoreColumnsOrder(DataGrid dataGrid, string collection)
    {
      if (collection == null)
      {
        return;
      }

      // Split undoes the save: for example "2'0'1" gives column 0 display index 2, column 1 index
      // 0 and column 2 index 1. Entries that do not parse are skipped.
      string[] values = collection.Split('\'');

      // The stored order is applied only when the count matches the grid's column count, 15 here
      // and 10 for LogGrid. Otherwise the XAML order stays.
      if (dataGrid.Name.Equals("RulesGrid") && values.Length != 15)
      {
        return;
      }

      if (dataGrid.Name.Equals("LogGrid") && values.Length != 10)
      {
        return;
      }
      
      // Grids with other names are not checked against a count.
      for (int i = 0; i < values.Length; i++)
      {
        int displayIndex;

        if (int.TryParse(values[i], out displayIndex))
        {
          dataGrid.Columns[i].DisplayIndex = displayIndex;
        }
      }
    }

    /// <summary>
    /// Saves columns size.
    /// </summary>
    private static string SaveColumnsSize(DataGrid dataGrid)
    {
      // Widths are the rendered ActualWidth values, written and parsed with the current culture,
      // so the saved text reads back under the same culture.
      var result = new StringBuilder();

      foreach (DataGridColumn column in dataGrid.Columns)
      {
        if (column.DisplayIndex == -1)
        {
          return null;
        }

        result.Append(column.ActualWidth);
        result.Append('\'');
      }

      return result.ToString(0, result.Length - 1);
    }

    /// <summary>
    /// Restores columns size.
    /// </summary>
    private static void RestoreColumnsSize(DataGrid dataGrid, string collection)
    {
      if (collection == null)
      {
        return;
      }

      string[] values = collection.Split('\'');

      if (dataGrid.Name.Equals("RulesGrid") && values.Length != 15)
      {
        return;
      }

      if (dataGrid.Name.Equals("LogGrid") && values.Length != 10)
      {
        return;
      }

      for (int i = 0; i < values.Length; i++)
      {
        double width;

        // The parsed number becomes a width in device-independent pixels through DataGridLength's
        // conversion from double, replacing any star or auto width from XAML.
        if (double.TryParse(values[i], out width))
        {
          dataGrid.Columns[i].Width = width;
        }
      }
    }
    
    /// <summary>
    /// Handles the Clear Security Log button click event.
    /// </summary>
    private void ClearSecurityLog(object sender, RoutedEventArgs e)
    {
      // Clearing the security log requires confirmation in an ActionDialog. The log is reloaded
      // only when the service reports success.
      Manager.Instance.Response = false;
      var actionDialog = new ActionDialog(DialogAction.ClearLog) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
      actionDialog.ShowDialog();

      if (actionDialog.Action)
      {
        Manager.Instance.Response = false;

        if (Manager.Instance.ProxyClient.ClearSecurityEventLog())
        {
          RefreshLogList();
        }
      }
    }

    /// <summary>
    /// Handles the Refresh button click event.
    /// </summary>
    private void RefreshLogList()
    {
      // Unlike RefreshRulesList, this runs whatever view is shown, and LoadingText looks at the
      // current grid's rows.
      if (WorkerLog.IsBusy)
      {
        return;
      }

      CanQuery = false;
      CanRequest = false;
      LoadingText.Text = SelectedDataGrid.Items.Count == 0 ? Lang.Items["793"] : string.Empty;
      LoadingAnimation.Visibility = Visibility.Visible;
      Status.Text = m_Busy;
      WorkerLog.RunWorkerAsync(BackgroundWorkerTask.GetLog);
    }

    /// <summary>
    /// Handles the LogConnectionsComboBox selection changed.
    /// </summary>
    private void LogConnectionsComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // This mapping matches the one in the constructor; index 0 gives 5157 and index 1 gives 5156
      // for the query.
      switch (LogConnectionsComboBox.SelectedIndex)
      {
        case 0:
          m_EventId = 5157;
          break;
        case 1:
          m_EventId = 5156;
          break;
      }
    
      RefreshLogList();
    }

    /// <summary>
    /// Handles the LogDirectionComboBox selection changed.
    /// </summary>
    private void LogDirectionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      switch (LogDirectionComboBox.SelectedIndex)
      {
        case 0:
          m_Direction = 0;
          break;
        case 1:
          m_Direction = 1;
          break;
      }

      RefreshLogList();
    }

    /// <summary>
    /// Handles the LogTimeFrameComboBox selection changed.
    /// </summary>
    private void LogTimeFrameComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      switch (LogTimeFrameComboBox.SelectedIndex)
      {
        case 0:
          m_Days = -1;
          break;
        case 1:
          m_Days = -3;
          break;
        case 2:
          m_Days = -7;
          break;
      }

      RefreshLogList();
    }

    /// <summary>
    /// Handles the LogGrid selection changed.
    /// </summary>
    private void LogGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Per-row log actions are available only while a log row is selected.
      CanRequest = !(LogGrid.SelectedItem == null);
    }

    /// <summary>
    /// Called when user press a key.
    /// </summary>
    private void LogGridPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Same key handling as the rules grid, except that Ctrl+Home and Ctrl+End get no extra
      // scrolling here.
      if (e.Key == Key.Return)
      {
        e.Handled = true;
      }

      m_ScrollViewer = GetVisualChild<ScrollViewer>(LogGrid);

      if (m_ScrollViewer == null)
      {
        return;
      }

      switch (e.Key)
      {
        case Key.PageUp:
          m_ScrollViewer.PageUp();
          e.Handled = true;
          break;
        case Key.PageDown:
          m_ScrollViewer.PageDown();
          e.Handled = true;
          break;
      }
    }
    
    /// <summary>
    /// Handles the Allow This Program menu item click event.
    /// </summary>
    private void AllowThisProgram(object sender, RoutedEventArgs e)
    {
      // The Program of every selected row in the current grid, log or files, becomes a rule with
      // the given action. CanRequest is set back to true afterwards.
      if (SelectedDataGrid == null)
      {
        return;
      }

      var selectedItems = new List<string>();
      
      if (SelectedDataGrid.SelectedItems.Count > 0)
      {
        selectedItems.AddRange(from object selectedItem in SelectedDataGrid.SelectedItems select ((RuleData) selectedItem).Program);
        CreateRule(selectedItems, "Allow");
      }
    
      CanRequest = true;
    }

    /// <summary>
    /// Handles the Block This Program menu item click event.
    /// </summary>
    private void BlockThisProgram(object sender, RoutedEventArgs e)
    {
      if (SelectedDataGrid == null)
      {
        return;
      }

      var selectedItems = new List<string>();
      
      if (SelectedDataGrid.SelectedItems.Count > 0)
      {
        selectedItems.AddRange(from object selectedItem in SelectedDataGrid.SelectedItems select ((RuleData) selectedItem).Program);
        CreateRule(selectedItems, "Block");
      }
    
      CanRequest = true;
    }

    /// <summary>
    /// Handles the Customize and Create menu item click event.
    /// </summary>
    private void CustomizeAndCreate(object sender, RoutedEventArgs e)
    {
      // The selected row is the template for the new rule. The tag is read from a MenuItem or a
      // Button and must name a RuleAction member, such as "Block".
      var ruleData = (RuleData)SelectedDataGrid.SelectedItem;

      if (ruleData == null)
      {
        return;
      }

      string value = string.Empty;
      var menuItem = sender as MenuItem;

      if (!ReferenceEquals(menuItem, null))
      {
        value = menuItem.Tag.ToString();
      }

      var button = sender as Button;

      if (!ReferenceEquals(button, null))
      {
        value = button.Tag.ToString();
      }

      // The new rule takes the tag's action and the current location.
      var rule = CopyRule<Data.RuleData>(ruleData);
      rule.Action = (RuleAction)Enum.Parse(typeof(RuleAction), value);
      rule.Location = RuleServices.GetLocation();
      // Response is reset before the properties window opens, so the check below sees only that
      // window's result.
      Manager.Instance.Response = false;
      Manager.Instance.ViewManager.OpenProperties(rule, ViewPurpose.Customize);

      // The properties window sets Response when it created the rule.
      if (Manager.Instance.Response)
      {
        // Any tag other than Allow gives the blocked result message.
        var message = value.Equals("Allow") ? ResultType.RuleAllowed : ResultType.RuleBlocked;
        var resultDialog = new ResultDialog(message, this, rule.Program);
        resultDialog.ShowDialog();
        Manager.Instance.Response = false;
      }

      CanRequest = true;
    }

    /// <summary>
    /// Handles the ExtraClick event.
    /// </summary>
    private void ExtraClick(object sender, RoutedEventArgs e)
    {
      // The button Tag picks the lookup: the two file actions use the row's Program, and the two
      // address actions use its RemoteAddresses.
      var button = sender as Button;

      if (button == null)
      {
        return;
      }

      var ruleData = SelectedDataGrid.SelectedItem as RuleData;

      if (ruleData == null)
      {
        return;
      }

      switch (button.Tag.ToString())
      {
        case "OpenFile":
          Manager.Instance.OpenFileLocation(ruleData.Program);
          break;
        case "CheckFile":
          Manager.Instance.CheckFile(ruleData.Program);
          break;
        case "WhoIs":
          Manager.Instance.WhoIs(ruleData.RemoteAddresses);
          break;
        case "CheckIp":
          Manager.Instance.CheckIp(ruleData.RemoteAddresses);
          break;
      }
    }
    
    /// <summary>
    /// Handles the FilesGrid selection changed.
    /// </summary>
    private void FilesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Per-row file actions are available only while a file row is selected.
      CanRequest = !(FilesGrid.SelectedItem == null);
    }

    /// <summary>
    /// Handles the Files Refresh button click event.
    /// </summary>
    private void RefreshFilesList()
    {
      // The scan starts from the current FolderPath. Rows found by a previous scan stay until the
      // new results replace them.
      if (WorkerFiles.IsBusy)
      {
        return;
      }

      CanQuery = false;
      CanRequest = false;
      LoadingText.Text = SelectedDataGrid.Items.Count == 0 ? Lang.Items["793"] : string.Empty;
      LoadingAnimation.Visibility = Visibility.Visible;
      Status.Text = m_Busy;
      WorkerFiles.RunWorkerAsync(BackgroundWorkerTask.GetFiles);
    }

    /// <summary>
    /// Returns a list files that matched the search pattern.
    /// </summary>
    private static IEnumerable<string> Search(string root, string searchPattern)
    {
      // The walk is breadth first with a queue. A folder's files are yielded before its subfolders
      // are queued. For example, a root holding a.exe and subfolder B yields root\a.exe, then
      // scans B. Folders that throw on listing, such as ones that deny access, are skipped.
      var pending = new Queue<string>();
      pending.Enqueue(root);
      
      string[] entries;

      while (pending.Count > 0)
      {
        var path = pending.Dequeue();

        entries = null;

        try
        {
          entries = Directory.GetFiles(path, searchPattern);
        }
        catch
        {
          // ignored
        }

        if (entries != null && entries.Length > 0)
        {
          foreach (var entry in entries)
          {
            yield return entry;
          }
        }

        entries = null;

        try
        {
          entries = Directory.GetDirectories(path);
        }
        catch
        {
          // ignored
        }

        if (entries != null && entries.Length > 0)
        {
          foreach (var entry in entries)
          {
            pending.Enqueue(entry);
          }
        }
      }
    }

    /// <summary>
    /// Attempts to get the actual program name.
    /// </summary>
    private static string GetFileName(string appPath)
    {
      // The name shown is the file description from the version resource when it has one.
      // Otherwise it is the file name, for example "tool.exe"; failures to read version
      // information also fall back to the file name.
      try
      {
        var versionInfo = FileVersionInfo.GetVersionInfo(appPath);
        string fileDescription = versionInfo.FileDescription;

        if (!string.IsNullOrEmpty(fileDescription))
        {
          return fileDescription;
        }
      }
      catch
      {
        // ignored
      }

      return Path.GetFileName(appPath);
    }

    /// <summary>
    /// Handles the Browse button click event.
    /// </summary>
    private void BrowseButtonClick(object sender, RoutedEventArgs e)
    {
      // The folder dialog opens at the current path, and choosing a folder starts a new scan at
      // once.
      using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
      {
        dialog.Description = Lang.Items["790"];
        dialog.RootFolder = Environment.SpecialFolder.MyComputer;
        dialog.ShowNewFolderButton = false;
        dialog.SelectedPath = FolderPath;

        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          FolderPath = dialog.SelectedPath;
          RefreshFilesList();
        }
      }
    }

    /// <summary>
    /// Copies rules between this window's Proxy.RuleData, whose members are texts, and the
    /// service's Data.RuleData by member name: enums by name, numbers and times as text.
    /// </summary>
    private static T CopyRule<T>(object rule)
    {
      // Null members are left out of the JSON, so the target keeps its own defaults for them. The
      // round trip always builds new objects, so changes to the result never reach the source.
      var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Converters = { new StringEnumConverter() } };
      return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(rule, settings));
    }

    /// <summary>
    /// Creates one rule per program with the given action ("Allow" or "Block"), as RuleServices does.
    /// </summary>
    private static void CreateRule(IEnumerable<string> programs, string action)
    {
      // Each program becomes its own service rule with protocol 256, the action parsed from its
      // name and the direction from RuleServices.GetDirection. All of them are sent in one list.
      RuleServices.CreateRule(programs.Select(x => new Data.RuleData { Program = x, Protocol = 256, Action = (RuleAction)Enum.Parse(typeof(RuleAction), action), Direction = RuleServices.GetDirection() }).ToList());
    }
    #endregion
  }
}
