/*
 * Shows a pop-up panel, whose content callers put into the public stack panel, anchored to an
 * element on a transparent canvas layer inside the main window's container. Pressing anywhere on
 * the layer outside the panel hides it and releasing removes the layer, while mouse and key events
 * inside the panel are marked handled so they do not bubble up to the layer. The static isVisible
 * flag is true from show until close, and the focusDefault event fires at the end of show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace WPFExplorer
{
    class MetroPopup
    {
        private MainWindow instance;
        private Canvas layer;
        public StackPanel sp;

        public event Action focusDefault;

        private Border b = null;

        public MetroPopup(MainWindow instance)
        {
            this.instance = instance;
            //prepare
            this.sp = new StackPanel();

            // Handling both mouse down and up here keeps clicks inside the panel from bubbling to
            // the layer handlers, which would hide and close the popup.
            sp.MouseDown += sp_MouseDown;
            sp.MouseUp += sp_MouseDown;
            
            sp.Orientation = Orientation.Vertical;
            sp.Background = new SolidColorBrush(Colors.White);
            // Key releases inside the panel are marked handled so they stop there.
            sp.KeyUp += (object sender, KeyEventArgs e) => {
                e.Handled = true;
            };
        }

        private void sp_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        //show method
        public void show(UIElement element, bool below)
        {
            isVisible = true;

            //make the layer
            this.layer = new Canvas();

            //add the canvas
            this.instance.mainContainer.Children.Add(this.layer);

            //get the position of the element

            Point positionElement = element.TransformToAncestor(this.instance).Transform(new Point(0, 0));
            double ex = positionElement.X;
            // Measured from the window's bottom so Canvas.SetBottom puts the popup's lower edge at
            // the element's top.
            double ey = (this.instance.ActualHeight - positionElement.Y);
            double ty = positionElement.Y + element.RenderSize.Height;

            //canvas
            this.layer.Background = new SolidColorBrush(Colors.Transparent);
            this.layer.MouseDown += layer_MouseDown;
            this.layer.MouseUp += layer_MouseUp;

            //selection border
            this.b = new Border();
            this.b.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
            this.b.Background = new SolidColorBrush(Colors.White);
            this.b.BorderThickness = new Thickness(2);
            this.b.Child = this.sp;

            //add the selection
            this.layer.Children.Add(this.b);

            //offset from the form to the button
            Canvas.SetLeft(this.b, ex);
            if (below) Canvas.SetTop(this.b, ty);
            else Canvas.SetBottom(this.b, ey);

            //animation
            if (!below)
                this.b.Style = System.Windows.Application.Current.Resources["animMenu"] as Style;
            else
                this.b.Style = System.Windows.Application.Current.Resources["animMenu2"] as Style;

            // Raised once the panel is in the visual tree, so subscribers can move focus into it.
            if (this.focusDefault != null) this.focusDefault();
        }

        private void layer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.b.Visibility = Visibility.Collapsed;
        }

        private void layer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.close();
        }

        //method to close
        public void close()
        {
            //remove the selector
            this.instance.mainContainer.Children.Remove(this.layer);

            //hide
            isVisible = false;
        }

        /// <summary>
        /// Static, so every instance reads and writes the same flag; any show sets it and any close
        /// clears it.
        /// </summary>
        public static bool isVisible = false;
    }
}
