/*
 * Fades the splash window out before it closes. The first close request is cancelled and replaced
 * by a one-second opacity animation down to zero. When that animation completes, the window is
 * closed again, and the AlreadyFaded flag lets this second close through.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Launcher
{
    public partial class AnimatedSplash : Window
    {
        bool AlreadyFaded;

        public AnimatedSplash()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AlreadyFaded = false;
        }


        void anim_Completed(object sender, EventArgs e)
        {
            
            
            // This re-enters Window_Closing, and because AlreadyFaded is now true the close is not
            // cancelled a second time.
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
                if (!AlreadyFaded)
                {
                    AlreadyFaded = true;
                    e.Cancel = true;
                    var anim = new DoubleAnimation(0, TimeSpan.FromSeconds(1));
                    anim.Completed += anim_Completed;
                    this.BeginAnimation(UIElement.OpacityProperty, anim);
                    
                }
          

        }
    }
}
