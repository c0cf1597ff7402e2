/*
 * Plain mutable holder for a version, a URL, a new-version flag, an error flag and error text.
 */
namespace WindowsFirewallControl.Update
{
    class UpdateConfig
    {
        public bool IsNewVersion { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public bool HasError { get; set; }
        public string Exception { get; set; }
    }
}
