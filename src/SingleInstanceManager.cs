/*
 * Keeps one running instance per machine, name and session. The first instance creates a named
 * event, waits on it through the thread pool and serves a remoting object over an IPC channel. A
 * later instance passes its flag and command-line arguments to that remote proxy, signals the
 * event and exits. The signal then invokes the caller's callback in the first process, using the
 * flag and arguments read from the proxy's static fields.
 */
namespace WindowsFirewallControl {
    public static class SingleInstanceManager {
        public static bool CreateSingleInstance(string name, System.EventHandler<InstanceCallbackEventArgs> callback, int sessionId) {
            System.Threading.EventWaitHandle waitHandle = null;
            // For example, machine PC1, name "wfc" and session 2 give "PC1-wfc-2", so each session
            // gets its own event.
            string eventName = string.Format("{0}-{1}-{2}", System.Environment.MachineName, name, sessionId);
            // The instance is treated as not first until opening the existing event fails. The
            // arguments are captured before either branch so both branches can use them.
            SingleInstanceProxy.IsFirstInstance = false;
            SingleInstanceProxy.CommandLineArgs = System.Environment.GetCommandLineArgs();
            try {
                waitHandle = System.Threading.EventWaitHandle.OpenExisting(eventName);
            } catch {
                SingleInstanceProxy.IsFirstInstance = true;
            }
            if (SingleInstanceProxy.IsFirstInstance) {
                // Auto-reset means each signal wakes the waiter once. The wait is re-registered
                // after each signal (executeOnlyOnce false) with no timeout (-1), so every later
                // launch triggers the callback.
                waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, eventName);
                System.Threading.ThreadPool.RegisterWaitForSingleObject(waitHandle, WaitOrTimerCallback, callback, -1, false);
                waitHandle.Close();
                // The remoting URI is the name followed by the session id, for example "wfc2",
                // matching what later instances connect to.
                RegisterRemoteType(name + sessionId);
            } else {
                // Arguments are sent before the event is set. The process then exits, so this
                // method only ever returns true.
                UpdateRemoteObject(name + sessionId);
                if (waitHandle != null) {
                    waitHandle.Set();
                }
                System.Environment.Exit(0);
            }
            return SingleInstanceProxy.IsFirstInstance;
        }
        private static void UpdateRemoteObject(string uri){
            System.Runtime.Remoting.Channels.Ipc.IpcClientChannel channel = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, true);
            SingleInstanceProxy proxy = System.Activator.GetObject(typeof(SingleInstanceProxy), string.Format("ipc://{0}{1}/{1}", System.Environment.MachineName, uri)) as SingleInstanceProxy;
            if (proxy != null) {
                proxy.SetCommandLineArgs(SingleInstanceProxy.IsFirstInstance, SingleInstanceProxy.CommandLineArgs);
            }
            // The client channel is unregistered right after the single call.
            System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
        }
        private static void RegisterRemoteType(string uri) {
            System.Diagnostics.Process process;
            try {
                System.Collections.IDictionary channelProperties = new System.Collections.Hashtable();
                // The port name matches the client URL. authorizedGroup is set to the current
                // Windows identity's name.
                channelProperties["portName"] = System.Environment.MachineName + uri;
                channelProperties["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider formatterProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
                // The Low filter level limits which types the binary formatter deserializes on
                // this channel.
                formatterProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
                System.Runtime.Remoting.Channels.Ipc.IpcServerChannel serverChannel = new System.Runtime.Remoting.Channels.Ipc.IpcServerChannel(channelProperties, formatterProvider);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(serverChannel, true);
                // Singleton mode routes every client call to the same proxy object.
                System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(SingleInstanceProxy), uri, System.Runtime.Remoting.WellKnownObjectMode.Singleton);
                process = System.Diagnostics.Process.GetCurrentProcess();
                process.Exited += delegate(object sender, System.EventArgs args) {
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(serverChannel);
                };
            } catch {
                // Any failure while setting up the server channel or service type shows this
                // notice and ends the process.
                System.Windows.MessageBox.Show("This program already runs on another user account. Because this program is designed to run as single instance, it cannot be started again under a different user account. Please use Task Manager to close any instances of 'wfc.exe' and then try again. Thank you for your understanding.", "Windows Firewall Control", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                System.Environment.Exit(0);
            }
        }
        private static void WaitOrTimerCallback(object state, bool timedOut) {
            // The state is the callback passed to RegisterWaitForSingleObject; any other state is
            // ignored.
            System.EventHandler<InstanceCallbackEventArgs> handler = state as System.EventHandler<InstanceCallbackEventArgs>;
            if (handler == null) {
                return;
            }
            // This runs on a thread-pool thread, so handlers that touch WPF UI must marshal to the
            // dispatcher. The handler itself is passed as the sender.
            handler.Invoke(state, new InstanceCallbackEventArgs(SingleInstanceProxy.IsFirstInstance, SingleInstanceProxy.CommandLineArgs));
        }
    }
}
