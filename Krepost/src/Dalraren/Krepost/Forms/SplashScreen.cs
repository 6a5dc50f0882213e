/*
 * Splash window that plays an opacity storyboard on the logo and tagline texts and checks the
 * license. Each animation's BeginTime is the sum of the earlier durations, so they play one after
 * another. The storyboard's Completed handler runs the license check and then closes the window.
 * Window_Loaded also waits three seconds without blocking, swaps the logo for the tagline and runs
 * the same check. A failed check shows a message and shuts down the application with exit code -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Media.Animation;

namespace Dalraren.Krepost.Forms
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public sealed partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();

            StatusText.Text = StringDecoder.DecodeString(1907192905);

            Storyboard storyboard;

            {
                // The logo fades in from 0 to 1 over the first second.
                var fadeIn = new DoubleAnimation
                {
                    From = 0.0,
                    To = 1.0,
                    Duration = new Duration(TimeSpan.FromSeconds(1)),
                };
                Storyboard.SetTargetName(fadeIn, LogoText.Name);
                Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));

                // Starts when the fade-in ends at second 1 and runs two seconds. It sets no From
                // or To.
                var showLogo = new DoubleAnimation
                {
                    BeginTime = fadeIn.Duration.TimeSpan,
                    Duration = new Duration(TimeSpan.FromSeconds(2)),
                };
                Storyboard.SetTargetName(showLogo, LogoText.Name);
                Storyboard.SetTargetProperty(showLogo, new PropertyPath(UIElement.OpacityProperty));

                // BeginTime is 1 + 2 = 3 s, so the logo goes from 1 to 0 by second 4.
                var fadeOut = new DoubleAnimation
                {
                    BeginTime = fadeIn.Duration.TimeSpan + showLogo.Duration.TimeSpan,
                    Duration = new Duration(TimeSpan.FromSeconds(1)),
                    From = 1.0,
                    To = 0.0,
                };
                Storyboard.SetTargetName(fadeOut, LogoText.Name);
                Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));

                // BeginTime is 1 + 2 + 1 = 4 s, so the tagline fades in from second 4 to second 6.
                var showTitle = new DoubleAnimation
                {
                    BeginTime = fadeIn.Duration.TimeSpan + showLogo.Duration.TimeSpan + fadeOut.Duration.TimeSpan,
                    Duration = new Duration(TimeSpan.FromSeconds(2)),
                    From = 0.0,
                    To = 1.0,
                };
                Storyboard.SetTargetName(showTitle, TaglineText.Name);
                Storyboard.SetTargetProperty(showTitle, new PropertyPath(UIElement.OpacityProperty));

                // Runs on the tagline from second 6 for three seconds, ending at second 9.
                var showRights = new DoubleAnimation
                {
                    BeginTime = fadeIn.Duration.TimeSpan + showLogo.Duration.TimeSpan + fadeOut.Duration.TimeSpan + showTitle.Duration.TimeSpan,
                    Duration = new Duration(TimeSpan.FromSeconds(3)),
                };
                Storyboard.SetTargetName(showRights, TaglineText.Name);
                Storyboard.SetTargetProperty(showRights, new PropertyPath(UIElement.OpacityProperty));

                // BeginTime is 1 + 2 + 1 + 2 + 3 = 9 s. It dims the tagline from 1 to 0.3 over
                // three seconds.
                var fadeTitle = new DoubleAnimation
                {
                    BeginTime = fadeIn.Duration.TimeSpan + showLogo.Duration.TimeSpan + fadeOut.Duration.TimeSpan + showTitle.Duration.TimeSpan + showRights.Duration.TimeSpan,
                    Duration = new Duration(TimeSpan.FromSeconds(3)),
                    From = 1.0,
                    To = 0.3,
                };
                Storyboard.SetTargetName(fadeTitle, TaglineText.Name);
                Storyboard.SetTargetProperty(fadeTitle, new PropertyPath(UIElement.OpacityProperty));

                storyboard = new Storyboard();
                storyboard.Children.Add(fadeIn);
                storyboard.Children.Add(showLogo);
                storyboard.Children.Add(fadeOut);
                storyboard.Children.Add(showTitle);
                storyboard.Children.Add(showRights);

                // Completed fires once the last child has ended, which is second 9 for the five
                // children added above.
                storyboard.Completed += new EventHandler(sb_Completed);
            }
            // Passing this window lets the target names set above resolve against its name scope.
            storyboard.Begin(this);
        }

        void sb_Completed(object d, EventArgs e)
        {
            CloseSplash_and_ShowMainForm();
            Close();
        }
        
        #region Event Handlers

        async void Window_Loaded(object d, RoutedEventArgs e)
        {
            // Waits without blocking the UI thread, so the storyboard keeps running meanwhile.
            await System.Threading.Tasks.Task.Delay(3000);
            // At the three-second mark, the logo is collapsed and the tagline is shown while the
            // storyboard still drives their opacity.
            this.Dispatcher.Invoke(new Action(delegate
            {
                LogoText.Visibility = Visibility.Collapsed;
                TaglineText.Visibility = Visibility.Visible;
            }));

			CloseSplash_and_ShowMainForm();
        }

		void CloseSplash_and_ShowMainForm()
		{
            // A valid license changes nothing here, and the caller carries on as before.
            bool result = Logger.IsValidLicense();

            if (!result)
            {
                MessageBox.Show(StringDecoder.DecodeString(1907181295));
                // Exit code -1 tells whoever started the process that the check failed.
                Application.Current.Shutdown(-1);
            }
		}

        void Hyperlink_RequestNavigate(object d, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
#endregion

        
    }
}
