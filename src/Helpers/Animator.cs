/*
 * Slides the main window along the bottom of the screen's work area, either nearly off the right
 * edge or back into view, and sets the collapse button's label to match. The state records the
 * last slide: HIDE after showing, SHOW after collapsing. A separate method fades in the speech
 * image when text arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TalTilWindows.Helpers
{
    class Animator
    {
        public enum CollapseButtonStates { SHOW, HIDE }

        private readonly Image speech;
        private readonly Window window;
        private readonly Button collapser;
        private CollapseButtonStates state = CollapseButtonStates.HIDE;

        public Animator(Image speech, Window window, Button collapser)
        {
            this.speech = speech;
            this.window = window;
            this.collapser = collapser;
        }

        public CollapseButtonStates getCurrentCollapseButtonState()
        {
            return state;
        }

        public void collapseWindowToTheRight()
        {
            // Only a strip as wide as the collapse button stays on screen: a work area ending at
            // 1920 and a button 30 wide give a left edge of 1890.
            slideTo(SystemParameters.WorkArea.Right - collapser.ActualWidth);
            collapser.Content = "<";
            state = CollapseButtonStates.SHOW;
        }

        public void showWindowFromRight()
        {
            slideTo(SystemParameters.WorkArea.Right - window.Width);
            collapser.Content = ">";
            state = CollapseButtonStates.HIDE;
        }

        // A short fade of the speech image when dictated text arrives; called from the socket's thread.
        public void animateSpeech()
        {
            window.Dispatcher.BeginInvoke(new Action(() =>
                speech.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.2, 1, TimeSpan.FromMilliseconds(600)))));
        }

        private void slideTo(double left)
        {
            window.Top = SystemParameters.WorkArea.Bottom - window.Height;
            window.BeginAnimation(Window.LeftProperty, new DoubleAnimation(left, TimeSpan.FromMilliseconds(300)));
        }
    }
}
