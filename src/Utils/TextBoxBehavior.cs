/*
 * Provides two attached properties for TextBox. One selects all text when the box gains focus,
 * also when focus comes from a click. The other clears the box whenever its value changes. Setting
 * SelectAllTextOnFocus to true subscribes static handlers, and setting it to false removes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsFirewallControl.Utils
{
    public class TextBoxBehavior
    {
        #region SelectAllTextOnFocus
        public static readonly DependencyProperty SelectAllTextOnFocusProperty = DependencyProperty.RegisterAttached("SelectAllTextOnFocus", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, OnSelectAllTextOnFocusChanged));

        public static bool GetSelectAllTextOnFocus(TextBox textBox)
        {
            return (bool)textBox.GetValue(SelectAllTextOnFocusProperty);
        }

        public static void SetSelectAllTextOnFocus(TextBox textBox, bool value)
        {
            textBox.SetValue(SelectAllTextOnFocusProperty, value);
        }

        private static void OnSelectAllTextOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Returning early for anything that is not a TextBox or not a bool lets the property
            // sit on other elements without effect.
            if (!(d is TextBox textBox))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                textBox.GotFocus += SelectAll;
                // Without this handler, the click that gives focus would place the caret and undo
                // the selection made in GotFocus.
                textBox.PreviewMouseDown += IgnoreMouseButton;
            }
            else
            {
                textBox.GotFocus -= SelectAll;
                textBox.PreviewMouseDown -= IgnoreMouseButton;
            }
        }

        private static void SelectAll(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so this handler also sees focus moving to child elements. Only a
            // focus event that began on a TextBox selects the text.
            if (!(e.OriginalSource is TextBox textBox))
            {
                return;
            }

            textBox.SelectAll();
        }

        private static void IgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBox textBox) || textBox.IsKeyboardFocusWithin)
			{
                return;
            }

            // Marking the press as handled stops the default caret placement. Focus then raises
            // GotFocus, which selects all text. Once the box has focus, later clicks behave
            // normally.
            e.Handled = true;
            textBox.Focus();
        }
        #endregion

        #region Clear
        public static readonly DependencyProperty ClearAllAttachedProperty = DependencyProperty.RegisterAttached("ClearAll", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, OnClearAllAttachedPropertyChanged));

        public static bool GetClearAll(TextBox target)
        {
            return (bool)target.GetValue(ClearAllAttachedProperty);
        }

        public static void SetClearAll(TextBox target, bool value)
        {
            target.SetValue(ClearAllAttachedProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes. So the text is cleared on each
        /// toggle, true to false as well as false to true, but not when the same value is set
        /// again.
        /// </summary>
        private static void OnClearAllAttachedPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((TextBox)o).Clear();
        }
        #endregion
    }
}
