/*
 * Shows a pop-up that asks the user how to handle pending connection requests, one
 * NotificationData at a time from the Waiting queue. The constructor shows the first request,
 * plays the optional sound, places the window and starts a one-second countdown unless the
 * configured timeout is zero. The Allow and Block buttons, and their temporary forms, fill in the
 * selected request's RuleData through CreateRuleExtension and pass it to the proxy client. After a
 * success, or on Ask me later, the request leaves the queue and the first remaining one is shown,
 * or the window closes if it was the last. Closing saves the placement, clears the manager's open
 * flag and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Timers.Timer;

namespace WindowsFirewallControl.Views
{
  public partial class Notification : WindowBase
  {
    #region Private Fields

    /// <summary>
    /// Requests this window still has to answer; each Add made after the window is shown plays the
    /// sound and refreshes the navigation properties through WaitingCollectionChanged.
    /// </summary>
    public ObservableCollection<NotificationData> Waiting = new ObservableCollection<NotificationData>();

    private NotificationData m_SelectedRuleData;
    /// <summary>
    /// Number of binding validation errors now present, kept by ValidationError; CanContinue is
    /// true only at zero.
    /// </summary>
    private int m_ValidationErrorsCount;
    private readonly Timer m_Timer;
    /// <summary>
    /// Seconds left before auto-close; the constructor replaces it with Manager.Instance.Timeout,
    /// where zero means no timer.
    /// </summary>
    private int m_Counter = 30;
    /// <summary>
    /// Set by CreateRule for the temporary buttons; CreateRuleExtension reads it to pick the group.
    /// </summary>
    private bool m_IsTempRule;
    /// <summary>
    /// Countdown text such as "(12)"; it stays empty until the first tick.
    /// </summary>
    private string m_CountDown = string.Empty;

    #endregion

    //--------------------------------------------------------------------------

    #region Constructors

    public Notification(NotificationData notificationData)
    {
      // Set before InitializeComponent, so the bindings created there read an already-filled
      // selection and queue.
      SelectedRuleData = notificationData;

      // The queue starts with the request the window was opened for, so the position text reads
      // "1/1".
      Waiting.Add(notificationData);

      // Sound, position and countdown come after InitializeComponent because CountDownText and
      // Width/Height only exist once the XAML is loaded.
      InitializeComponent();
      Topmost = Manager.Instance.NotificationOnTop;

      if (Manager.Instance.IsNotificationSound)
      {
        Manager.Instance.PlayNotificationSound();
      }

      // Places the window 6 pixels in from the lower right corner of the work area;
      // OnSourceInitialized calls RestorePosition after this.
      Left = SystemParameters.WorkArea.Right - Width - 6;
      Top = SystemParameters.WorkArea.Bottom - Height - 6;

      // With a timeout of 30, successive ticks show "(29)" down to "(0)", and the 31st tick closes
      // the window, about 31 seconds after opening.
      m_Counter = Manager.Instance.Timeout;

      if (m_Counter != 0)
      {
        // Ticks every 1000 ms; each tick lowers m_Counter by one until TimerElapsed closes the
        // window.
        m_Timer = new Timer { Interval = 1000 };
        m_Timer.Elapsed += TimerElapsed;
        m_Timer.Enabled = true;
      }
      else
      {
        CountDownText.Visibility = Visibility.Hidden;
      }
    }

    #endregion
    
    /// <summary>
    /// Adds play the sound when it is enabled. Any change, including the removals made by
    /// CreateRule and AskMeLater, re-announces the navigation buttons and the position text.
    /// </summary>
    private void WaitingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add && Manager.Instance.IsNotificationSound)
      {
        Manager.Instance.PlayNotificationSound();
      }

      OnPropertyChanged("CanGoBack");
      OnPropertyChanged("CanGoNext");
      OnPropertyChanged("Count");
    }

    //--------------------------------------------------------------------------

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);

      WindowPlacement.RestorePosition(this, RegValue.PlacementNotification);

      // Attached here, after the constructor's own Add, so that first request does not play the
      // sound a second time.
      Waiting.CollectionChanged += WaitingCollectionChanged;
    }

    //--------------------------------------------------------------------------

    protected override void OnClosing(CancelEventArgs e)
    {
      WindowPlacement.SavePosition(this, RegValue.PlacementNotification);

      // Runs on every close path: an answered last request, Escape, the timer or the window's own
      // close button.
      Manager.Instance.IsNotificationOpen = false;

      Waiting.CollectionChanged -= WaitingCollectionChanged;

      // m_Timer is null when the timeout was zero; otherwise the tick handler is detached and the
      // timer disposed, so no later tick calls Close again.
      if (m_Timer != null)
      {
        m_Timer.Elapsed -= TimerElapsed;
        m_Timer.Stop();
        m_Timer.Dispose();
      }

      base.OnClosing(e);
    }

    //--------------------------------------------------------------------------

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      // CountDownText is only visible when the timer exists, so this check also keeps m_Timer from
      // being null; hovering cancels the auto-close for good.
      if (CountDownText.Visibility == Visibility.Visible)
      {
        m_Timer.Elapsed -= TimerElapsed;
        m_Timer.Enabled = false;
        CountDownText.Visibility = Visibility.Hidden;
      }

      base.OnMouseEnter(e);
    }

    //--------------------------------------------------------------------------

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Escape works like Ask me later: the current request is dropped without a rule, and the
      // window closes if it was the last one.
      if (e.Key == Key.Escape)
      {
        AskMeLater(null, null);
      }

      base.OnKeyDown(e);
    }

    //--------------------------------------------------------------------------

    public string WindowTitle
    {
      // A translated prefix followed by the time the current request's event was generated.
      get { return string.Format("{0} - {1}", Lang.Items["800"], SelectedRuleData.RuleData.TimeGenerated); }
    }

    //--------------------------------------------------------------------------

    public NotificationData SelectedRuleData
    {
      get { return m_SelectedRuleData; }
      set
      {
        m_SelectedRuleData = value;
        // Every request starts in its non-editing view, so a customize panel left open on another
        // request does not carry over.
        m_SelectedRuleData.IsEditing = false;
        OnPropertyChanged("SelectedRuleData");
        OnPropertyChanged("CanGoBack");
        OnPropertyChanged("CanGoNext");
        OnPropertyChanged("Count");
        OnPropertyChanged("WindowTitle");
      }
    }

    //--------------------------------------------------------------------------

    public string Count
    {
      // One-based position over queue length; the second of three requests gives "2/3".
      get { return string.Format("{0}/{1}", Waiting.IndexOf(SelectedRuleData) + 1, Waiting.Count); }
    }

    public bool CanContinue
    {
      get { return m_ValidationErrorsCount == 0; }
    }

    public string CountDown
    {
      get { return m_CountDown; }
      set
      {
        if (m_CountDown != value)
        {
          m_CountDown = value;
          OnPropertyChanged("CountDown");
        }
      }
    }

    public bool CanGoNext
    {
      get
      {
        // With a single request, both navigation buttons are off.
        if (Waiting.Count == 1)
        {
          return false;
        }
        return Waiting.IndexOf(SelectedRuleData) < Waiting.Count - 1;
      }
    }

    public bool CanGoBack
    {
      get
      {
        if (Waiting.Count == 1)
        {
          return false;
        }
        return Waiting.IndexOf(SelectedRuleData) > 0;
      }
    }

    //--------------------------------------------------------------------------

    private void ProgramPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Copies only the program's file name, not its full path, to the clipboard; nothing happens
      // when the path is null.
      if (SelectedRuleData.RuleData.Program != null)
      {
        Clipboard.SetText(System.IO.Path.GetFileName(SelectedRuleData.RuleData.Program));
      }
    }

    /// <summary>
    /// A right click on the program runs the manager's file check; left and right clicks on the
    /// remote address call WhoIs and CheckIp.
    /// </summary>
    private void ProgramPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      Manager.Instance.CheckFile(SelectedRuleData.RuleData.Program);
    }

    private void Remote_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      Manager.Instance.CheckIp(SelectedRuleData.RuleData.RemoteAddresses);
    }

    private void Remote_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Manager.Instance.WhoIs(SelectedRuleData.RuleData.RemoteAddresses);
    }

    private void CreateRule(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;

      if (button == null)
      {
        return;
      }

      // Reset on every click, so an earlier temporary choice cannot make a permanent rule
      // temporary.
      m_IsTempRule = false;

      // The button's Tag selects the action; any other tag leaves the existing Action unchanged.
      switch (button.Tag.ToString())
      {
        case "Allow":
          SelectedRuleData.RuleData.Action = RuleAction.Allow;
          break;
        case "Block":
          SelectedRuleData.RuleData.Action = RuleAction.Block;
          break;
        case "TempAllow":
          m_IsTempRule = true;
          SelectedRuleData.RuleData.Action = RuleAction.Allow;
          break;
        case "TempBlock":
          m_IsTempRule = true;
          SelectedRuleData.RuleData.Action = RuleAction.Block;
          break;
      }

      try
      {
        // The fields are filled first, because the proxy client receives RuleData as it stands.
        CreateRuleExtension();

        // A false result becomes an exception, so it reaches the same message box as other
        // failures.
        if (!Manager.Instance.ProxyClient.CreateRule(SelectedRuleData.RuleData))
          throw new InvalidOperationException(TranslationService.GetValue("054"));

        // After success, the handled request leaves the queue and the first remaining request is
        // shown, not the one that followed it.
        if (Waiting.Count > 1)
        {
          Waiting.Remove(SelectedRuleData);
          SelectedRuleData = Waiting[0];
        }
        else
        {
          Close();
        }
      }
      catch (Exception ex)
      {
        // A failure while building or creating the rule is shown; the request stays in the
        // window, with the rest of the queue.
        MessageBox.Show(this, ex.Message);
      }
    }

    private void CreateRuleExtension()
    {
      // Direction is overwritten with the manager's current setting.
      SelectedRuleData.RuleData.Direction = Manager.Instance.Direction;

      if (SelectedRuleData.IsEditing)
      {
        // While customizing, the user's edit values replace the values carried by the request.
        SelectedRuleData.RuleData.Name = SelectedRuleData.EditName;
        // Edit fields are trimmed; an empty one (null, as a rule without ports has) stays null.
        SelectedRuleData.RuleData.LocalPorts = SelectedRuleData.EditLocalPorts?.Trim();
        SelectedRuleData.RuleData.RemotePorts = SelectedRuleData.EditRemotePorts?.Trim();
        SelectedRuleData.RuleData.RemoteAddresses = SelectedRuleData.EditRemoteAddresses?.Trim();
        SelectedRuleData.RuleData.Protocol = SelectedRuleData.EditProtocol;

        if (!SelectedRuleData.IsPortEnabled)
        {
          // Any and ICMP rules carry no ports, so both port lists are cleared.
          SelectedRuleData.RuleData.LocalPorts = null;
          SelectedRuleData.RuleData.RemotePorts = null;
        }
      }
      else
      {
        SelectedRuleData.RuleData.LocalPorts = null;
        SelectedRuleData.RuleData.RemotePorts = null;
        SelectedRuleData.RuleData.RemoteAddresses = null;
        SelectedRuleData.RuleData.Name = null;
        // Without customizing, the rule covers the whole program: ports, addresses and name are
        // cleared, and only ICMPv4 (1) is kept as a protocol, any other becomes any (256).
        SelectedRuleData.RuleData.Protocol = SelectedRuleData.RuleData.Protocol == 1 ? 1 : 256;
      }

      // The temporary buttons put the rule in the temporary group; all others use the default
      // group.
      SelectedRuleData.RuleData.Group = !m_IsTempRule ? ProfilesService.DefaultGroup : ProfilesService.TemporaryGroup;
    }

    /// <summary>
    /// Drops the request from the queue without creating a rule; the sender and event arguments are
    /// not read, so OnKeyDown can pass nulls.
    /// </summary>
    private void AskMeLater(object sender, RoutedEventArgs e)
    {
      if (Waiting.Count > 1)
      {
        Waiting.Remove(SelectedRuleData);
        SelectedRuleData = Waiting[0];
      }
      else
      {
        Close();
      }
    }

    private void ValidationError(object sender, ValidationErrorEventArgs e)
    {
      // Any action other than Added counts as a removed error.
      if (e.Action == ValidationErrorEventAction.Added)
      {
        m_ValidationErrorsCount++;
      }
      else
      {
        m_ValidationErrorsCount--;
      }

      OnPropertyChanged("CanContinue");
    }

    private void TimerElapsed(object sender, ElapsedEventArgs e)
    {
      // The zero check comes before the decrement, so "(0)" stays on screen for one more tick
      // before closing.
      if (m_Counter == 0)
      {
        // Elapsed fires on a pool thread, so Close is run through the application dispatcher.
        Application.Current.Dispatcher.Invoke(new Action(Close));
        return;
      }

      m_Counter--;

      CountDown = string.Format("({0})", m_Counter);
    }

    //--------------------------------------------------------------------------

    private void NextClick(object sender, RoutedEventArgs e)
    {
      // Requires CanGoNext: if the selected request is the last one, index + 1 is out of range.
      var index = Waiting.IndexOf(SelectedRuleData);
      SelectedRuleData = Waiting[index + 1];

      OnPropertyChanged("CanGoBack");
      OnPropertyChanged("CanGoNext");
    }

    //--------------------------------------------------------------------------

    private void BackClick(object sender, RoutedEventArgs e)
    {
      // Requires CanGoBack: if the selected request is the first one, index - 1 is -1.
      var index = Waiting.IndexOf(SelectedRuleData);
      SelectedRuleData = Waiting[index - 1];

      OnPropertyChanged("CanGoBack");
      OnPropertyChanged("CanGoNext");
    }

    //--------------------------------------------------------------------------

    private void CustomizeClick(object sender, RoutedEventArgs e)
    {
      // CreateRuleExtension copies the Edit fields only while IsEditing is true.
      SelectedRuleData.IsEditing = !SelectedRuleData.IsEditing;
    }
    
    //--------------------------------------------------------------------------

    private void ClearFieldClick(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;

      if (button == null)
      {
        return;
      }

      // Tags 1 to 4 clear the name, local ports, remote ports and remote addresses; each becomes
      // an empty string, not null.
      switch (button.Tag.ToString())
      {
        case "1":
          SelectedRuleData.EditName = string.Empty;
          break;
        case "2":
          SelectedRuleData.EditLocalPorts = string.Empty;
          break;
        case "3":
          SelectedRuleData.EditRemotePorts = string.Empty;
          break;
        case "4":
          SelectedRuleData.EditRemoteAddresses = string.Empty;
          break;
      }
    }
    
    //--------------------------------------------------------------------------

    private void IconClick(object sender, RoutedEventArgs e)
    {
      // Passes the full program path to the manager's OpenFileLocation.
      Manager.Instance.OpenFileLocation(SelectedRuleData.RuleData.Program);
    }
  }
}
