namespace WindowsFirewallControl.Behaviors
{
    /// <summary>
    /// Attached property for a progress bar: setting SmoothValue animates the bar's Value
    /// from the previous value to the new one instead of jumping there.
    /// </summary>
    public class ProgressBarSmoother
    {
        //an additional buffer property
        public static readonly System.Windows.DependencyProperty SmoothValueProperty = System.Windows.DependencyProperty.RegisterAttached("SmoothValue", typeof(double), typeof(ProgressBarSmoother), new System.Windows.PropertyMetadata(0.0, new System.Windows.PropertyChangedCallback(changing)));
        //getting transition value
        public static double GetSmoothValue(System.Windows.DependencyObject obj) { return (double)obj.GetValue(SmoothValueProperty); }
        //setting transition value
        public static void SetSmoothValue(System.Windows.DependencyObject obj, double value) { obj.SetValue(SmoothValueProperty, value); }

        /// <summary>
        /// Starts an animation of the progress bar's value from the old transition value to the new one
        /// </summary>
        /// <param name="d">the progress bar whose transition value is changing</param>
        /// <param name="e">details of the changed property, holding the old and new values</param>
        static void changing(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Animates from the old transition value to the new one over 5000 ms, so a jump from
            // 20 to 80 moves the bar gradually across five seconds.
            System.Windows.Media.Animation.DoubleAnimation smooth = new System.Windows.Media.Animation.DoubleAnimation((double)e.OldValue, (double)e.NewValue,
                new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, 5000)));
            (d as System.Windows.Controls.ProgressBar).BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty,
                smooth, System.Windows.Media.Animation.HandoffBehavior.Compose);
        }
    }
}
