/*
 * Shows a message panel inside the main window by laying a translucent black grid over the
 * window's container. The panel holds a title, wrapped message text and a right-aligned row of
 * buttons: with a yes action there are Yes and No buttons, without one a single button labelled by
 * UI.getText("OK"). Yes runs its action and then closes, while No or OK closes first and then runs
 * the optional no action. Only the grid from the latest show call is remembered, so close removes
 * that one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace WPFExplorer
{
    //the dialog shows a message on a dimmed layer over the window content
    class MetroMessageBox
    {
        private MainWindow instance;
        private Grid g;
        /// <summary>
        /// The window is kept so show and close can reach its mainContainer.
        /// </summary>
        public MetroMessageBox(MainWindow instance) {
            this.instance = instance;
        }

        //show method, called by user to show the message
        public void show(string title, string message, Action yesAction)
        {
            // Without a no action, the No button only closes the dialog.
            this.show(title, message, yesAction, null);
        }

        public void show(string title, string message, Action yesAction, Action noAction)
        {
            //create grid
            this.g = new System.Windows.Controls.Grid();
            // Alpha 100 out of 255 gives a translucent black layer over the content beneath.
            this.g.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            this.instance.mainContainer.Children.Add(g);

            //stack
            StackPanel sp = new StackPanel();
            sp.Background = new SolidColorBrush((Color)Application.Current.FindResource("PanelBackgroundColor"));
            // The band is centered vertically and stretches across, while the inner panel below is
            // fixed at 700 units wide.
            sp.VerticalAlignment = VerticalAlignment.Center;

            //inner StackPanel
            StackPanel dsp = new StackPanel();
            dsp.Width = 700;
            dsp.Orientation = Orientation.Vertical;

            //ok button
            Button okButton = new Button();
            Button yesButton = null;
            
            //is ok?
            if (yesAction != null)
            {
                // The same button serves as No when a yes action exists and as OK otherwise.
                okButton.Content = "No";
                yesButton = new Button();
                yesButton.Content = "Yes";
                yesButton.Style = System.Windows.Application.Current.FindResource("metrowhite") as Style;
                yesButton.Width = 100;
                yesButton.Height = 40;
                yesButton.Margin = new Thickness(10, 10, 10, 20);
                // The yes action runs before close, whereas the no action below runs after it.
                yesButton.Click += (sender, args) => { yesAction(); close(); };
            }
            else
            {
                okButton.Content = UI.getText("OK");
            }
            okButton.Style = System.Windows.Application.Current.FindResource("metrowhite") as Style;
            okButton.Width = 100;
            okButton.Height = 40;
            okButton.Margin = new Thickness(10,10,10,20);
            okButton.Click += (sender, args) => { close(); if (noAction != null) noAction(); };

            //creae panel for ok/nok
            StackPanel gs = new StackPanel();
            gs.Orientation = Orientation.Horizontal;
            gs.HorizontalAlignment = HorizontalAlignment.Right;
            // Yes is added first, so it sits to the left of No in the right-aligned row.
            if (yesButton != null) gs.Children.Add(yesButton);
            gs.Children.Add(okButton);

            //title
            TextBlock titleblock = new TextBlock();
            titleblock.Text = title;
            titleblock.Foreground = new SolidColorBrush(Colors.White);
            titleblock.FontSize = 24;
            titleblock.FontFamily = new FontFamily("Segoe UI Semilight");
            titleblock.Margin = new Thickness(20, 10, 20, 10);

            //message
            TextBlock messageblock = new TextBlock();
            messageblock.Text = message;
            messageblock.TextWrapping = TextWrapping.Wrap;
            messageblock.Foreground = new SolidColorBrush(Colors.White);
            messageblock.FontSize = 14;
            messageblock.FontFamily = new FontFamily("Segoe UI Semilight");
            messageblock.Margin = new Thickness(20, 10, 20, 10);

            //attach
            dsp.Children.Add(titleblock);
            dsp.Children.Add(messageblock);
            dsp.Children.Add(gs);
            sp.Children.Add(dsp);
            this.g.Children.Add(sp);
        }

        //close
        public void close()
        {
            //remove
            this.instance.mainContainer.Children.Remove(this.g);
        }
    }
}
