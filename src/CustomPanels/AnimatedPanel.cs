/*
 * Arranges children at target rectangles that callers register through AnimatedArrange, and moves
 * them there over Duration along a quadratic ease-in-out curve. Three maps keyed by child hold
 * each child's start, last arranged and final rectangle. ArrangeOverride reads all three and
 * updates the current one. While time remains, it hooks CompositionTarget.Rendering so each
 * rendered frame invalidates arrange again, and every pass moves the children one step further.
 * The animated flag decides when a new run may start, and size changes and child clearing reset
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using WPFExplorer.Dialogs;

namespace WPFExplorer.CustomPanels
{
    public class AnimatedPanel : VirtualizingPanel
    {

        /// <summary>
        /// These set only the size of the off-screen rectangle that new children start from. They
        /// do not limit the targets given to AnimatedArrange.
        /// </summary>
        public int itemWidth = 204;
        public int itemHeight = 104;

        /// <summary>
        /// Length of one run, 300 ms by default. It sets the end time and is also the scale passed
        /// to getCurrentValue.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
          "Duration",
          typeof(TimeSpan),
          typeof(AnimatedPanel),
          new UIPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Clearing the flag and all three maps makes the next pass treat every child as new and
        /// fade it in from the start rectangle.
        /// </summary>
        protected override void OnClearChildren()
        {
            animated = false;
            startPositions.Clear();
            currentPositions.Clear();
            finalPositions.Clear();
            base.OnClearChildren();
        }

        Dictionary<UIElement, Rect> startPositions = new Dictionary<UIElement, Rect>();
        Dictionary<UIElement, Rect> currentPositions = new Dictionary<UIElement, Rect>();
        Dictionary<UIElement, Rect> finalPositions = new Dictionary<UIElement, Rect>();
        protected Size _availableSize;
        protected Size _prevAvailableSize;
        protected Size _extent;
        protected double _HorizontalOffset;

        DateTime lastUpdate = DateTime.Now;
        DateTime startTime = DateTime.Now;
        DateTime endTime = DateTime.Now;
        /// <summary>
        /// Stays true from the start of a run until a resize or child clearing, and while set,
        /// changed targets start no new timed run. IsAnimating instead turns false once the time
        /// runs out.
        /// </summary>
        public bool animated = false;
        public bool IsAnimating = false;
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            animated = false;
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            DateTime now = DateTime.Now;
            Rect outsideRect = new Rect(0, -10, itemWidth, itemHeight);

            foreach (UIElement child in this.InternalChildren)
            {
                if (!startPositions.ContainsKey(child))
                {
                    // A new child is invisible until RATIO raises its opacity, and it starts 10
                    // units above the top-left corner.
                    child.Opacity = 0;
                    currentPositions[child] = outsideRect;
                    startPositions[child] = outsideRect;
                }
            }


            bool newRow = false;
            // Runs only when no run is in progress: a single child whose start and final
            // rectangles differ is enough to begin one. Every child must already have a final
            // rectangle, or the lookup throws.
            if (!animated)
            {
                foreach (UIElement child in this.InternalChildren)
                {
                    if (startPositions.ContainsKey(child))
                    {
                        {
                            Rect startPosition = startPositions[child];
                            Rect finalPosition = finalPositions[child];

                            if (startPosition.Left != finalPosition.Left
                                || startPosition.Top != finalPosition.Top
                                || startPosition.Width != finalPosition.Width
                                || startPosition.Height != finalPosition.Height)
                            {
                                newRow = true;
                                break;
                            }
                        }
                    }
                }
            }
            // A new run restarts the clock, so with the default Duration, endTime is now plus 300
            // ms.
            if (newRow)
            {
                animated = true;
                IsAnimating = true;
                lastUpdate = now;
                startTime = now;
                endTime = lastUpdate.AddMilliseconds(Duration.TotalMilliseconds);
            }

            // d1 is the time left and d2 the time elapsed, both in ms. Once d1 is zero or less,
            // RATIO stays 1, so every child lands exactly on its target.
            double d1 = (endTime - now).TotalMilliseconds;
            double d2 = (now - startTime).TotalMilliseconds;
            double RATIO = 1.0;
            if (d1 > 0) RATIO = getCurrentValue(d2, 0, 1, Duration.TotalMilliseconds);

            foreach (UIElement child in this.InternalChildren)
            {
                // On a run's first pass the start rectangles catch up with the targets, so the
                // check above sees no change until new targets arrive.
                if (newRow) startPositions[child] = finalPositions[child];
                Rect endPosition = finalPositions[child];
                // Each pass moves a child by RATIO of its remaining distance from the last
                // arranged rectangle. With Left 0, target 204 and RATIO 0.125, x becomes 25.5, and
                // the next pass starts from there.
                Rect currentPosition = currentPositions[child];

                // compute the location for each item
                double x = (endPosition.Left - currentPosition.Left) * RATIO + currentPosition.Left;
                double y = (endPosition.Top - currentPosition.Top) * RATIO + currentPosition.Top;
                double w = (endPosition.Width - currentPosition.Width) * RATIO + currentPosition.Width;
                double h = (endPosition.Height - currentPosition.Height) * RATIO + currentPosition.Height;
                Rect location = new Rect(x, y, w, h);
                // Opacity follows RATIO until it reaches 1.0, and after that this line leaves it
                // alone.
                if (child.Opacity != 1.0d) child.Opacity = RATIO;
                child.Arrange(location);
                currentPositions[child] = location;
            }
            lastUpdate = now;


            // Removing the handler first keeps at most one subscription. It is added back only
            // while time remains, so frames keep queuing arrange passes until the run ends.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            if (d1 > 0)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
                MainWindow.isAnimating = true;
            }
            else
            {
                MainWindow.isAnimating = false;
                IsAnimating = false;
            }

            clean(ref startPositions);
            clean(ref finalPositions);
            clean(ref currentPositions);

            return base.ArrangeOverride(finalSize);
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            this.InvalidateArrange();
        }

        /// <summary>
        /// Rebuilds a map only when its count differs from the child count, copying each current
        /// child's entry. The ref parameter lets the caller's field take the new map.
        /// </summary>
        void clean(ref Dictionary<UIElement, Rect> dictionary)
        {
            if(dictionary.Count != this.Children.Count)
            {
                Dictionary<UIElement, Rect> dict2 = new Dictionary<UIElement, Rect>();
                foreach (UIElement child in this.InternalChildren)
                {
                    dict2[child] = dictionary[child];
                }
                dictionary = dict2;
            }
        }

        public void AnimatedArrange(UIElement child, Rect finalSize)
        {
            finalPositions[child] = finalSize;
        }

        /// <summary>
        /// Scales time to half-durations, accelerating in the first half and decelerating in the
        /// second. With duration 300, change 1 and begin 0, time 75 gives 0.125, 150 gives 0.5 and
        /// 225 gives 0.875.
        /// </summary>
        public double getCurrentValue(double time, double begin, double change, double duration)
        {
            if ((time /= duration / 2) < 1) return change / 2 * time * time + begin;
            return -change / 2 * ((--time) * (time - 2) - 1) + begin;
        }
    }
}
