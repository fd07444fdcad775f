/*
 * Builds a drop-down menu of buttons and shows it on an overlay inside the main window's
 * container. AddItem fills a vertical stack panel of buttons, and show adds a transparent canvas
 * layer, wraps the panel in a blue-bordered box and places it at a given element, either below it
 * or opening upward from its top edge. Pressing the mouse anywhere on the layer hides the box and
 * releasing it removes the layer. Clicking an item removes the menu and then runs the item's
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace WPFExplorer
{
    class MetroMenu
    {
        private MainWindow instance;
        private Canvas layer;
        private StackPanel sp;

        private Border b = null;

        /// <summary>
        /// The stack panel is created with the menu, so items can be added before show is called.
        /// </summary>
        public MetroMenu(MainWindow instance)
        {
            this.instance = instance;
            //prepare
            this.sp = new StackPanel();
            sp.Orientation = Orientation.Vertical;
            sp.Background = new SolidColorBrush(Colors.White);
        }

        //show method
        public void show(UIElement element, bool below)
        {
            //make the layer
            this.layer = new Canvas();

            //add the canvas
            this.instance.mainContainer.Children.Add(this.layer);

            //get the position of the element

            Point positionElement = element.TransformToAncestor(this.instance).Transform(new Point(0, 0));
            double ex = positionElement.X;
            // Distance from the element's top to the window's bottom, used with Canvas.SetBottom
            // so the menu's lower edge meets the element's top; for example a window 800 high and
            // an element at Y 700 give 100.
            double ey = (this.instance.ActualHeight - positionElement.Y);
            double ty = positionElement.Y + element.RenderSize.Height;

            //canvas
            this.layer.Background = new SolidColorBrush(Colors.Transparent);
            // The transparent brush makes the empty canvas area hit-testable, so clicks outside
            // the menu reach these handlers.
            this.layer.MouseDown += layer_MouseDown;
            this.layer.MouseUp += layer_MouseUp;

            //selection border
            this.b = new Border();
            this.b.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3E8EE5"));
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
        }

        private void layer_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The box is hidden on press while the layer stays until the release, so both press
            // and release land on the layer.
            this.b.Visibility = Visibility.Collapsed;
        }

        private void layer_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.close();
        }

        //method to add an item
        public void AddItem(String text, Action command, bool ischecked)
        {
            Button mi = new Button();
            mi.Style = System.Windows.Application.Current.FindResource("mnuButton") as Style;
            mi.Content = text;
            // A null command disables the button, so its click handler is not reached with a null
            // action.
            if (command == null) mi.IsEnabled = false;
            // A checked item carries the Tag "a", an unchecked one an empty string.
            if (ischecked) mi.Tag = "a";
            else mi.Tag = "";

            mi.Background = new SolidColorBrush(Colors.White);
            mi.Click += (sender, e) =>
            {
                close();
                command();
            };
            sp.Children.Add(mi);
        }

        //overload to make it easier
        public void AddItem(String text, Action command)
        {
            this.AddItem(text, command, false);
        }

        //method to close
        public void close()
        {
            //remove the selector
            this.instance.mainContainer.Children.Remove(this.layer);
        }
    }
}
