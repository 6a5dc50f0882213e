/*
 * Window that ends in one of three ways. OK closes it with a true dialog result. Cancel shuts down
 * the whole application. The activation button opens a ManualActivation dialog and closes this
 * window with a true result only when that dialog also returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Dalraren.Krepost.Forms
{
    /// <summary>
    /// Interaction logic for Registration.xaml
    /// </summary>
    public sealed partial class Register : Window
    {
        public Register()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Register_Loaded);
        }

#region Event Handlers

        void Register_Loaded(object d, RoutedEventArgs e)
        {
        }

        void Hyperlink_RequestNavigate(object d, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI in an outside process, and marking the event handled
            // keeps this window from navigating to it itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        void p_OnUnLoaded(object d, RoutedEventArgs e)
        {
        }

        void btn_Cancel(object d, RoutedEventArgs e)
        {
            // Shuts down the application instead of closing with a false dialog result.
            Application.Current.Shutdown();
        }

        void btn_Ok(object d, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        void btn_OpenActivationForm(object d, RoutedEventArgs e)
        {
            ManualActivation x = new ManualActivation();
            bool? result = x.ShowDialog();
            // A false or null result from the activation dialog leaves this window open.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                DialogResult = true;
                this.Close();
            }
        }

#endregion
    }
}
