/*
 * Runs a rotating storyboard only while the control is shown. The storyboard is looked up once at
 * construction, started when visibility turns true and stopped when it turns false.
 */
using System.Windows.Controls;

namespace WindowsFirewallControl.UserControls {
    public partial class LoadingAnimation : UserControl {
        private readonly System.Windows.Media.Animation.Storyboard storyBoard;

        public LoadingAnimation() {
            InitializeComponent();
            // This is null when the resource is absent, and then every later visibility change
            // does nothing.
            storyBoard = TryFindResource("RotateStoryboard") as System.Windows.Media.Animation.Storyboard;
            IsVisibleChanged += VisibilityChanged;
        }

        private void VisibilityChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            if (storyBoard == null) {
                return;
            }

            // Only a true new value starts the animation; any other value stops and resets it.
            if (e.NewValue != null && (bool)e.NewValue) {
                storyBoard.Begin();
                storyBoard.Resume();
            } else {
                storyBoard.Stop();
            }
        }
    }
}
