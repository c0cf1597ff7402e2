using System;

namespace WindowsFirewallControl
{
    /// <summary>
    /// What a later start of the program hands to the first: whether it was the first, and its
    /// command-line arguments.
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; }

        public string[] CommandLineArgs { get; }
    }
}
