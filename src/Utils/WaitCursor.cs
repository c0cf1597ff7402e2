/*
 * Sets the WPF wait cursor as the application-wide mouse override when created, and puts back the
 * earlier override on Dispose, so a using block shows a busy cursor for its duration.
 */
using System.Windows.Input;

namespace WindowsFirewallControl.Utils
{
    public class WaitCursor : System.IDisposable
    {
        #region Private Fields

        private readonly Cursor m_PreviousCursor;

        #endregion

        #region Constructors

        public WaitCursor()
        {
            m_PreviousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = m_PreviousCursor;
        }

        #endregion
    }
}
