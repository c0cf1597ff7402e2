/*
 * Sorts items by the text a value converter shows for them, not by the items themselves, in either
 * direction.
 */
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;

namespace WindowsFirewallControl.Utils
{
    internal class ComparerWithComparer : IComparer
    {
        private readonly IValueConverter m_Converter;
        private readonly ListSortDirection m_Direction;

        #region Constructors
        public ComparerWithComparer(IValueConverter converter, ListSortDirection direction)
        {
            m_Converter = converter;
            m_Direction = direction;
        }
        #endregion

        #region IComparer Members
        public int Compare(object x, object y)
        {
            // Both items pass through the same converter, with string as the target type and the
            // thread's current culture, so the sort order follows what the converter displays.
            object _x = m_Converter.Convert(x, typeof(string), null, Thread.CurrentThread.CurrentCulture);
            object _y = m_Converter.Convert(y, typeof(string), null, Thread.CurrentThread.CurrentCulture);

            if (m_Direction == ListSortDirection.Ascending)
            {
                return Comparer.Default.Compare(_x, _y);
            }
            else
            {
                // Descending negates the ascending result. Comparer.Default places null before any
                // other value, so nulls end up last here.
                return Comparer.Default.Compare(_x, _y) * -1;
            }
        }
        #endregion
    }
}
