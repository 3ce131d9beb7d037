/*
 * Builds a chain of WPF animation timelines that all act on one named FrameworkElement, so callers
 * can write fluent sequences such as fade, resize, margin slide, translate and scale. Each builder
 * creates a DoubleAnimation, a ThicknessAnimation or a key-frame animation aimed at a property
 * path, then passes it through the overridden Add, which stamps the element's name as the
 * Storyboard target. Translation and scale builders first find or create a transform on the
 * element and register a name for it, so their child animations target that transform instead.
 * When FillBehavior.Stop is requested, a Completed handler writes the final value to the real
 * property. Target values such as ActualWidth or the current Margin are read when the builder
 * method runs.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Common.Helpers;
using System.Collections;
using System.Collections.Generic;

namespace Common.Animations
{
    /// <summary>
    /// Timeline list bound to a single element; every timeline entering through Add, AddRange,
    /// Insert or InsertRange gets that element's name as its Storyboard target name.
    /// </summary>
    public sealed class PinnedToElementTimelineList : TimelineList
    {
        #region Public properties

        /// <summary>
        /// Rejects a null element first, then resolves the element's name through NameScopeHelper
        /// against ContainingObject; an element with no name found there also fails with
        /// ArgumentNullException, because storyboards locate targets by name.
        /// </summary>
        public PinnedToElementTimelineList(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            AssociatedFrameworkElement = frameworkElement;
            // The name lookup is scoped by ContainingObject, so the element must be registered
            // where later storyboards will resolve names, not merely have a Name property set.
            AssociatedFrameworkElementName = NameScopeHelper.FindElementName(AssociatedFrameworkElement, ContainingObject);
            if (AssociatedFrameworkElementName == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement), $"{nameof(frameworkElement)} does not have name");
            }
        }

        /// <summary>
        /// The element whose properties the Completed handlers write directly and whose Width,
        /// Height, ActualWidth, ActualHeight and Margin are sampled when builders run.
        /// </summary>
        public FrameworkElement AssociatedFrameworkElement { get; }

        /// <summary>
        /// Name written as TargetName on every timeline added to this list; it is fixed at
        /// construction and never re-resolved.
        /// </summary>
        public string AssociatedFrameworkElementName { get; }

        /// <summary>
        /// Hides the base method so fluent chains keep this derived type; the cast only succeeds if
        /// the base call returns this same instance, otherwise it throws InvalidCastException.
        /// </summary>
        public new PinnedToElementTimelineList ApplyCustomTimeline(Timeline timeline, PropertyPath targetProperty = null, EventHandler onCompleted = null)
        {
            return (PinnedToElementTimelineList)base.ApplyCustomTimeline(timeline, targetProperty, onCompleted);
        }

        /// <summary>
        /// Millisecond pause overload that hides the base version and casts the base result back so
        /// later calls in the chain can still reach the element-specific builders.
        /// </summary>
        public new PinnedToElementTimelineList Wait(int millisecondsDuration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return (PinnedToElementTimelineList)base.Wait(millisecondsDuration, fillBehavior);
        }

        /// <summary>
        /// Duration-based pause; like the other hiding wrappers, it relies on the base returning
        /// this list for the downcast.
        /// </summary>
        public new PinnedToElementTimelineList Wait(Duration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return (PinnedToElementTimelineList)base.Wait(duration, fillBehavior);
        }

        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Converts milliseconds to a Duration, for example 250 becomes 0.25 seconds, then fades to
        /// full opacity.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeIn(int millisecondsDuration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearFadeIn(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), fillBehavior);
        }

        /// <summary>
        /// A fade-in is just a linear fade to opacity 1.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeIn(Duration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearFadeTo(duration, 1, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload of the linear fade to opacity 0.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeOut(int millisecondsDuration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearFadeOut(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), fillBehavior);
        }

        /// <summary>
        /// A fade-out is a linear fade to opacity 0.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeOut(Duration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearFadeTo(duration, 0d, fillBehavior);
        }

        /// <summary>
        /// Millisecond convenience overload; opacity is passed through unchanged, so values outside
        /// 0 to 1 are not clamped here.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeTo(int millisecondsDuration, double opacity, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearFadeTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), opacity, fillBehavior);
        }

        /// <summary>
        /// Creates a single DoubleAnimation with only a To value, so the fade starts from whatever
        /// opacity the element has when the storyboard reaches it.
        /// </summary>
        public PinnedToElementTimelineList LinearFadeTo(Duration duration, double opacity, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            var da = new DoubleAnimation(opacity, duration);
            da.FillBehavior = fillBehavior;
            // The property path is relative; the target itself comes from the element name stamped
            // by Add below.
            Storyboard.SetTargetProperty(da, new PropertyPath("(FrameworkElement.Opacity)"));

            //We should manually change opacity's value
            if (fillBehavior == FillBehavior.Stop)
            {
                // With FillBehavior.Stop the animation releases the property at the end and
                // opacity falls back to its base value, for example snapping from 0 back to 1
                // after a fade-out; assigning the final value here makes the result stick.
                da.Completed += (s, e) => AssociatedFrameworkElement.Opacity = opacity;
            }

            // Goes through the overridden Add, which sets the element name as target name before
            // storing the timeline.
            Add(da);

            return this;
        }

        /// <summary>
        /// Millisecond overload of the eased fade to opacity 1.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeIn(int millisecondsDuration, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingFadeIn(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), easingFunction, fillBehavior);
        }

        /// <summary>
        /// An eased fade-in targets opacity 1 through the key-frame builder.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeIn(Duration duration, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingFadeTo(duration, 1d, easingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload of the eased fade to opacity 0.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeOut(int millisecondsDuration, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingFadeOut(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), easingFunction, fillBehavior);
        }

        /// <summary>
        /// An eased fade-out targets opacity 0 through the key-frame builder.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeOut(Duration duration, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingFadeTo(duration, 0d, easingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload that forwards to the Duration-based eased fade.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeTo(int millisecondsDuration, double opacity, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingFadeTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), opacity, easingFunction, fillBehavior);
        }

        /// <summary>
        /// Uses a key-frame animation with one eased frame instead of a DoubleAnimation so the
        /// easing function shapes the whole run from the current opacity to the target.
        /// </summary>
        public PinnedToElementTimelineList EasingFadeTo(Duration duration, double opacity, IEasingFunction easingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            var dua = new DoubleAnimationUsingKeyFrames();
            dua.Duration = duration;
            // With a single frame, KeyTime.Uniform places it at the end of the duration, so the
            // frame is reached exactly when the animation finishes.
            dua.KeyFrames.Add(new EasingDoubleKeyFrame(opacity, KeyTime.Uniform, easingFunction));
            dua.FillBehavior = fillBehavior;
            Storyboard.SetTargetProperty(dua, new PropertyPath("(FrameworkElement.Opacity)"));

            //We should manually change opacity's value
            if (fillBehavior == FillBehavior.Stop)
            {
                // Same reason as the linear fade: Stop would otherwise restore the pre-animation
                // opacity once the timeline completes.
                dua.Completed += (s, e) => AssociatedFrameworkElement.Opacity = opacity;
            }

            Add(dua);

            return this;
        }

        /// <summary>
        /// Millisecond overload; the default of -1 for width or height means that axis is left
        /// alone.
        /// </summary>
        public PinnedToElementTimelineList LinearSizeSlideTo(int millisecondsDuration, double width = -1, double height = -1, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearSizeSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), width, height, fillBehavior);
        }

        /// <summary>
        /// Builds up to two width and height animations; any negative value skips that axis, and
        /// the result is added as one timeline, a parallel pair, or nothing at all.
        /// </summary>
        public PinnedToElementTimelineList LinearSizeSlideTo(Duration duration, double width = -1, double height = -1, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            // Temporary container; it is only added itself when both axes are animated.
            var pt = new ParallelTimeline();
            if (width >= 0)
            {
                DoubleAnimation widthDoubleAnimation;
                // A set Width can be animated from its current value, so only a To value is given.
                if (!double.IsNaN(AssociatedFrameworkElement.Width))
                {
                    widthDoubleAnimation = new DoubleAnimation(width, duration);
                }
                else
                {
                    // An unset Width is NaN and gives the animation no numeric start, so the start
                    // is taken from ActualWidth, which is the rendered size at the moment this
                    // method runs, not when the timeline plays.
                    widthDoubleAnimation = new DoubleAnimation(AssociatedFrameworkElement.ActualWidth, width, duration);
                }
                widthDoubleAnimation.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(widthDoubleAnimation, new PropertyPath("(FrameworkElement.Width)"));

                //We should manually change width and height values
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Without this, Stop would return Width to its base value, which may be NaN,
                    // so the element would snap back to auto sizing.
                    widthDoubleAnimation.Completed += (s, e) => AssociatedFrameworkElement.Width = width;
                }

                pt.Children.Add(widthDoubleAnimation);
            }

            if (height >= 0)
            {
                DoubleAnimation heightDoubleAnimation;
                // Height follows the same rule as width: animate from the current Height when set,
                // otherwise from the rendered ActualHeight.
                if (!double.IsNaN(AssociatedFrameworkElement.Height))
                {
                    heightDoubleAnimation = new DoubleAnimation(height, duration);
                }
                else
                {
                    heightDoubleAnimation = new DoubleAnimation(AssociatedFrameworkElement.ActualHeight, height, duration);
                }
                heightDoubleAnimation.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(heightDoubleAnimation, new PropertyPath("(FrameworkElement.Height)"));

                //We should manually change width and height values
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Writes the final height for the Stop case so the element does not revert to
                    // its base Height.
                    heightDoubleAnimation.Completed += (s, e) => AssociatedFrameworkElement.Height = height;
                }

                pt.Children.Add(heightDoubleAnimation);
            }

            // A single axis is added directly, so Add stamps the element name on that animation
            // itself; for example, a width of 200 and the default height of -1 gives one width
            // animation.
            if (pt.Children.Count == 1)
            {
                Add(pt.Children[0]);
            }
            else if (pt.Children.Count > 1)
            {
                // Both axes run together under one parallel timeline; Add gives it the element
                // name, which its children inherit as target.
                Add(pt);
            }

            return this;
        }

        /// <summary>
        /// Uniform-easing overload in milliseconds that passes the same easing function to both
        /// axes.
        /// </summary>
        public PinnedToElementTimelineList EasingSizeSlideTo(int millisecondsDuration, double width = -1, double height = -1, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingSizeSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), width, height, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Duration overload that passes one easing function for both width and height.
        /// </summary>
        public PinnedToElementTimelineList EasingSizeSlideTo(Duration duration, double width = -1, double height = -1, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingSizeSlideTo(duration, width, height, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload with separate width and height easing functions.
        /// </summary>
        public PinnedToElementTimelineList EasingSizeSlideTo(int millisecondsDuration, double width = -1, double height = -1, IEasingFunction widthEasingFunction = null, IEasingFunction heightEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingSizeSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), width, height, widthEasingFunction, heightEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Key-frame version of the size slide; a null easing function for an axis falls back to a
        /// linear key frame, and negative sizes skip that axis.
        /// </summary>
        public PinnedToElementTimelineList EasingSizeSlideTo(Duration duration, double width = -1, double height = -1, IEasingFunction widthEasingFunction = null, IEasingFunction heightEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            var pt = new ParallelTimeline();
            if (width >= 0)
            {
                var widthDoubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
                widthDoubleAnimationUsingKeyFrames.Duration = duration;
                // When Width is unset (NaN) there is no base value to start from, so a discrete
                // first frame supplies the rendered ActualWidth sampled now.
                if (double.IsNaN(AssociatedFrameworkElement.Width))
                {
                    widthDoubleAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteDoubleKeyFrame(AssociatedFrameworkElement.ActualWidth, KeyTime.Paced));
                }

                // The final frame is eased when a function is given and linear otherwise; the cast
                // to DoubleKeyFrame lets both branches of the conditional share one type.
                widthDoubleAnimationUsingKeyFrames.KeyFrames.Add(widthEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame(width, KeyTime.Uniform, widthEasingFunction) : new LinearDoubleKeyFrame(width, KeyTime.Uniform));
                widthDoubleAnimationUsingKeyFrames.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(widthDoubleAnimationUsingKeyFrames, new PropertyPath("(FrameworkElement.Width)"));

                //We should manually change width and height values
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Keeps the target width after a Stop fill behavior releases the animated
                    // value.
                    widthDoubleAnimationUsingKeyFrames.Completed += (s, e) => AssociatedFrameworkElement.Width = width;
                }

                pt.Children.Add(widthDoubleAnimationUsingKeyFrames);
            }

            if (height >= 0)
            {
                var heightDoubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
                heightDoubleAnimationUsingKeyFrames.Duration = duration;
                // For an unset Height, a discrete frame holding ActualHeight gives the animation a
                // numeric starting point.
                if (double.IsNaN(AssociatedFrameworkElement.Height))
                {
                    heightDoubleAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteDoubleKeyFrame(AssociatedFrameworkElement.ActualHeight, KeyTime.Paced));
                }

                // Chooses an eased or linear final frame for height, independent of the width
                // choice.
                heightDoubleAnimationUsingKeyFrames.KeyFrames.Add(heightEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame(height, KeyTime.Uniform, heightEasingFunction) : new LinearDoubleKeyFrame(height, KeyTime.Uniform));
                heightDoubleAnimationUsingKeyFrames.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(heightDoubleAnimationUsingKeyFrames, new PropertyPath("(FrameworkElement.Height)"));

                //We should manually change width and height values
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Keeps the target height after a Stop fill behavior releases the animated
                    // value.
                    heightDoubleAnimationUsingKeyFrames.Completed += (s, e) => AssociatedFrameworkElement.Height = height;
                }

                pt.Children.Add(heightDoubleAnimationUsingKeyFrames);
            }

            // Same collapse rule as the linear size slide: one animation is added alone, two go in
            // the parallel timeline, none adds nothing.
            if (pt.Children.Count == 1)
            {
                Add(pt.Children[0]);
            }
            else if (pt.Children.Count > 1)
            {
                Add(pt);
            }

            return this;
        }

        /// <summary>
        /// Millisecond overload; each null side keeps the margin value the element has when the
        /// Duration overload runs.
        /// </summary>
        public PinnedToElementTimelineList LinearMarginSlideTo(int millisecondsDuration, double? left = null, double? top = null, double? right = null, double? bottom = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearMarginSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), left, top, right, bottom, fillBehavior);
        }

        /// <summary>
        /// Animates Margin toward a thickness merged from the given sides and the current ones;
        /// when all four sides are null nothing is added and the list is returned unchanged.
        /// </summary>
        public PinnedToElementTimelineList LinearMarginSlideTo(Duration duration, double? left = null, double? top = null, double? right = null, double? bottom = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (left != null || top != null || right != null || bottom != null)
            {
                // The current margin is read now, so an earlier queued animation that changes
                // Margin does not affect the sides left null here.
                var originalMargin = AssociatedFrameworkElement.Margin;
                // For example, with a current margin of (10,5,10,5) and left set to 30, the target
                // becomes (30,5,10,5).
                var newMargin = new Thickness(left ?? originalMargin.Left,
                                           top ?? originalMargin.Top,
                                           right ?? originalMargin.Right,
                                           bottom ?? originalMargin.Bottom);

                // Only a To value is given, so the animation starts from the margin in effect when
                // it begins playing.
                var ta = new ThicknessAnimation(newMargin, duration);
                ta.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(ta, new PropertyPath("(FrameworkElement.Margin)"));

                //We should manually change margin's value
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Stop would otherwise restore the original margin after the slide, so the
                    // merged margin is assigned here.
                    ta.Completed += (s, e) => AssociatedFrameworkElement.Margin = newMargin;
                }

                Add(ta);
            }

            return this;
        }

        /// <summary>
        /// Millisecond overload of the eased margin slide.
        /// </summary>
        public PinnedToElementTimelineList EasingMarginSlideTo(int millisecondsDuration, double? left = null, double? top = null, double? right = null, double? bottom = null, IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingMarginSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), left, top, right, bottom, easingFunction, fillBehavior);
        }

        /// <summary>
        /// Eased margin slide; same merging and all-null rule as the linear version, with a single
        /// key frame carrying the easing.
        /// </summary>
        public PinnedToElementTimelineList EasingMarginSlideTo(Duration duration, double? left = null, double? top = null, double? right = null, double? bottom = null, IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (left != null || top != null || right != null || bottom != null)
            {
                var originalMargin = AssociatedFrameworkElement.Margin;
                // Merges the given sides with the current margin read at call time, exactly as the
                // linear version does with the null-coalescing operator.
                var newMargin = new Thickness(left != null ? (double)left : originalMargin.Left,
                                           top != null ? (double)top : originalMargin.Top,
                                           right != null ? (double)right : originalMargin.Right,
                                           bottom != null ? (double)bottom : originalMargin.Bottom);

                var taukf = new ThicknessAnimationUsingKeyFrames();
                taukf.Duration = duration;
                // A null easing function gives a linear key frame; otherwise an eased frame at the
                // end of the duration.
                taukf.KeyFrames.Add(easingFunction != null ? (ThicknessKeyFrame)new EasingThicknessKeyFrame(newMargin, KeyTime.Uniform, easingFunction) : new LinearThicknessKeyFrame(newMargin, KeyTime.Uniform));
                taukf.FillBehavior = fillBehavior;
                Storyboard.SetTargetProperty(taukf, new PropertyPath("(FrameworkElement.Margin)"));

                //We should manually change margin's value
                if (fillBehavior == FillBehavior.Stop)
                {
                    // Makes the merged margin permanent when the animation stops holding its end
                    // value.
                    taukf.Completed += (s, e) => AssociatedFrameworkElement.Margin = newMargin;
                }

                Add(taukf);
            }

            return this;
        }

        /// <summary>
        /// Millisecond overload; a null x or y leaves that component of the translation unanimated.
        /// </summary>
        public PinnedToElementTimelineList LinearRenderTranslationSlideTo(int millisecondsDuration, double? x = null, double? y = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearRenderTranslationSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), x, y, fillBehavior);
        }

        /// <summary>
        /// Moves the element through a TranslateTransform in its render transform; when both x and
        /// y are null nothing is added, and the transform is neither looked up nor registered.
        /// </summary>
        public PinnedToElementTimelineList LinearRenderTranslationSlideTo(Duration duration, double? x = null, double? y = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (x != null || y != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddRenderTransform<TranslateTransform>(AssociatedFrameworkElement);
                // Names are registered in the containing object when one is set, otherwise on the
                // element itself, matching where storyboards will resolve them.
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                // Reuses any name the transform already has in that scope, so repeated calls do
                // not register it again.
                var translateTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (translateTransformName == null)
                {
                    // For example, an element named Panel gets a transform registered as
                    // PanelRenderTranslate.
                    translateTransformName = AssociatedFrameworkElement.Name + "RenderTranslate";
                    targetNameScope.RegisterName(translateTransformName, transform);
                }

                // The parallel timeline receives the element name through Add, while each child
                // keeps the transform name set on it, and a child's own target name takes
                // precedence over an inherited one.
                var pt = new ParallelTimeline();

                if (x != null)
                {
                    // Only a To value is set, so the move starts from the transform's current X.
                    var da = new DoubleAnimation((double)x, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(TranslateTransform.X)"));
                    // The child targets the transform by name, not the element; adding it directly
                    // through Add would overwrite this name, which is why it is always wrapped.
                    Storyboard.SetTargetName(da, translateTransformName);

                    //We should manually change X and Y's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Stop would release the animated X and the element would jump back, so
                        // the final offset is written to the transform itself.
                        da.Completed += (s, e) => transform.X = (double)x;
                    }

                    pt.Children.Add(da);
                }

                if (y != null)
                {
                    // Y follows the same pattern as X, sharing the same registered transform name.
                    var da = new DoubleAnimation((double)y, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(TranslateTransform.Y)"));
                    Storyboard.SetTargetName(da, translateTransformName);

                    //We should manually change X and Y's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Writes the final Y to the transform so it persists after a Stop fill
                        // behavior.
                        da.Completed += (s, e) => transform.Y = (double)y;
                    }

                    pt.Children.Add(da);
                }

                // At least one child always exists here because the outer check needs x or y, so
                // the container is added even for a single axis, keeping the transform target on
                // the child.
                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        /// <summary>
        /// Uniform-easing overload in milliseconds that applies one easing function to both X and
        /// Y.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderTranslationSlideTo(int millisecondsDuration, double? x = null, double? y = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderTranslationSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), x, y, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Duration overload that applies one easing function to both X and Y.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderTranslationSlideTo(Duration duration, double? x = null, double? y = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderTranslationSlideTo(duration, x, y, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload with separate easing functions for X and Y.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderTranslationSlideTo(int millisecondsDuration, double? x, double? y, IEasingFunction xEasingFunction, IEasingFunction yEasingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderTranslationSlideTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), x, y, xEasingFunction, yEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Key-frame version of the translation; transform lookup, naming and wrapping follow the
        /// linear version, and a null easing function gives a linear frame for that axis.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderTranslationSlideTo(Duration duration, double? x, double? y, IEasingFunction xEasingFunction, IEasingFunction yEasingFunction, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (x != null || y != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddRenderTransform<TranslateTransform>(AssociatedFrameworkElement);
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                var translateTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (translateTransformName == null)
                {
                    translateTransformName = AssociatedFrameworkElement.Name + "RenderTranslate";
                    targetNameScope.RegisterName(translateTransformName, transform);
                }

                var pt = new ParallelTimeline();

                if (x != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    // One final frame per axis; KeyTime.Uniform puts a lone frame at the end of
                    // the duration.
                    dua.KeyFrames.Add(xEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)x, KeyTime.Uniform, xEasingFunction) : new LinearDoubleKeyFrame((double)x, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(TranslateTransform.X)"));
                    Storyboard.SetTargetName(dua, translateTransformName);

                    //We should manually change X and Y's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final X on the transform when the fill behavior is Stop.
                        dua.Completed += (s, e) => transform.X = (double)x;
                    }

                    pt.Children.Add(dua);
                }

                if (y != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    dua.KeyFrames.Add(yEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)y, KeyTime.Uniform, yEasingFunction) : new LinearDoubleKeyFrame((double)y, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(TranslateTransform.Y)"));
                    Storyboard.SetTargetName(dua, translateTransformName);

                    //We should manually change X and Y's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final Y on the transform when the fill behavior is Stop.
                        dua.Completed += (s, e) => transform.Y = (double)y;
                    }

                    pt.Children.Add(dua);
                }

                // Always wraps the axis animations so Add sets the element name only on the
                // container and not over the transform names.
                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        /// <summary>
        /// Millisecond overload; a null scale on an axis leaves that axis unanimated.
        /// </summary>
        public PinnedToElementTimelineList LinearRenderScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearRenderScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, fillBehavior);
        }

        /// <summary>
        /// Scales through a ScaleTransform in the render transform, which changes how the element
        /// is drawn without changing its layout slot; nothing is registered or added when both
        /// scales are null.
        /// </summary>
        public PinnedToElementTimelineList LinearRenderScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (scaleX != null || scaleY != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddRenderTransform<ScaleTransform>(AssociatedFrameworkElement);
                // Registers in the containing object when set, otherwise on the element, as the
                // translation builders do.
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                var scaleTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (scaleTransformName == null)
                {
                    // Render scaling uses its own name suffix, so it never collides with the
                    // layout scale transform registered for the same element.
                    scaleTransformName = AssociatedFrameworkElement.Name + "RenderScale";
                    targetNameScope.RegisterName(scaleTransformName, transform);
                }

                var pt = new ParallelTimeline();

                if (scaleX != null)
                {
                    // Only a To value is set, so scaling continues from the transform's current
                    // ScaleX, which is 1 for a fresh transform.
                    var da = new DoubleAnimation((double)scaleX, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(ScaleTransform.ScaleX)"));
                    Storyboard.SetTargetName(da, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleX on the transform after a Stop fill behavior
                        // releases it.
                        da.Completed += (s, e) => transform.ScaleX = (double)scaleX;
                    }

                    pt.Children.Add(da);
                }

                if (scaleY != null)
                {
                    var da = new DoubleAnimation((double)scaleY, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(ScaleTransform.ScaleY)"));
                    Storyboard.SetTargetName(da, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleY on the transform after a Stop fill behavior
                        // releases it.
                        da.Completed += (s, e) => transform.ScaleY = (double)scaleY;
                    }

                    pt.Children.Add(da);
                }

                // The scale animations stay inside the container so their transform target names
                // are not replaced by Add.
                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        /// <summary>
        /// Millisecond overload of the layout scale.
        /// </summary>
        public PinnedToElementTimelineList LinearLayoutScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return LinearLayoutScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, fillBehavior);
        }

        /// <summary>
        /// Same as the render scale but on the layout transform, so the scaled size also takes part
        /// in measuring and arranging the element and its neighbours.
        /// </summary>
        public PinnedToElementTimelineList LinearLayoutScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (scaleX != null || scaleY != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddLayoutTransform<ScaleTransform>(AssociatedFrameworkElement);
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                var scaleTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (scaleTransformName == null)
                {
                    // For example, an element named Panel gets PanelLayoutScale here, distinct
                    // from PanelRenderScale, so both transforms can coexist in one name scope.
                    scaleTransformName = AssociatedFrameworkElement.Name + "LayoutScale";
                    targetNameScope.RegisterName(scaleTransformName, transform);
                }

                var pt = new ParallelTimeline();

                if (scaleX != null)
                {
                    var da = new DoubleAnimation((double)scaleX, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(ScaleTransform.ScaleX)"));
                    Storyboard.SetTargetName(da, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleX on the layout transform for the Stop case.
                        da.Completed += (s, e) => transform.ScaleX = (double)scaleX;
                    }

                    pt.Children.Add(da);
                }

                if (scaleY != null)
                {
                    var da = new DoubleAnimation((double)scaleY, duration);
                    da.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(da, new PropertyPath("(ScaleTransform.ScaleY)"));
                    Storyboard.SetTargetName(da, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleY on the layout transform for the Stop case.
                        da.Completed += (s, e) => transform.ScaleY = (double)scaleY;
                    }

                    pt.Children.Add(da);
                }

                // The container is added even for a single axis so the children keep the layout
                // transform as their target.
                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        /// <summary>
        /// Uniform-easing overload in milliseconds for the render scale.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Duration overload that applies one easing function to both render scale axes.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderScaleTo(duration, scaleX, scaleY, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload with per-axis easing functions for the render scale.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, IEasingFunction scaleXEasingFunction = null, IEasingFunction scaleYEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingRenderScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, scaleXEasingFunction, scaleYEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Key-frame version of the render scale; it uses the same RenderScale name as the linear
        /// version, so both builders animate one shared transform.
        /// </summary>
        public PinnedToElementTimelineList EasingRenderScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, IEasingFunction scaleXEasingFunction = null, IEasingFunction scaleYEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (scaleX != null || scaleY != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddRenderTransform<ScaleTransform>(AssociatedFrameworkElement);
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                var scaleTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (scaleTransformName == null)
                {
                    scaleTransformName = AssociatedFrameworkElement.Name + "RenderScale";
                    targetNameScope.RegisterName(scaleTransformName, transform);
                }

                var pt = new ParallelTimeline();

                if (scaleX != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    // A null easing function for this axis gives a linear final frame; otherwise
                    // the frame is eased.
                    dua.KeyFrames.Add(scaleXEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)scaleX, KeyTime.Uniform, scaleXEasingFunction) : new LinearDoubleKeyFrame((double)scaleX, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(ScaleTransform.ScaleX)"));
                    Storyboard.SetTargetName(dua, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleX for the Stop case.
                        dua.Completed += (s, e) => transform.ScaleX = (double)scaleX;
                    }

                    pt.Children.Add(dua);
                }

                if (scaleY != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    dua.KeyFrames.Add(scaleYEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)scaleY, KeyTime.Uniform, scaleYEasingFunction) : new LinearDoubleKeyFrame((double)scaleY, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(ScaleTransform.ScaleY)"));
                    Storyboard.SetTargetName(dua, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        dua.Completed += (s, e) => transform.ScaleY = (double)scaleY;
                    }

                    pt.Children.Add(dua);
                }

                // The container is always used when any axis is animated, for the same target-name
                // reason as the other transform builders.
                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        /// <summary>
        /// Uniform-easing overload in milliseconds for the layout scale.
        /// </summary>
        public PinnedToElementTimelineList EasingLayoutScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingLayoutScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Duration overload that applies one easing function to both layout scale axes.
        /// </summary>
        public PinnedToElementTimelineList EasingLayoutScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, IEasingFunction uniformEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingLayoutScaleTo(duration, scaleX, scaleY, uniformEasingFunction, uniformEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Millisecond overload with per-axis easing functions for the layout scale.
        /// </summary>
        public PinnedToElementTimelineList EasingLayoutScaleTo(int millisecondsDuration, double? scaleX = null, double? scaleY = null, IEasingFunction scaleXEasingFunction = null, IEasingFunction scaleYEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return EasingLayoutScaleTo(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), scaleX, scaleY, scaleXEasingFunction, scaleYEasingFunction, fillBehavior);
        }

        /// <summary>
        /// Key-frame version of the layout scale, sharing the LayoutScale-suffixed transform with
        /// the linear layout builder.
        /// </summary>
        public PinnedToElementTimelineList EasingLayoutScaleTo(Duration duration, double? scaleX = null, double? scaleY = null, IEasingFunction scaleXEasingFunction = null, IEasingFunction scaleYEasingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            if (scaleX != null || scaleY != null)
            {
                //We should find existing transform or create new one and register its name in the name scope where target is located if it wasn't registered yet
                var transform = ControlsHelper.FindOrAddLayoutTransform<ScaleTransform>(AssociatedFrameworkElement);
                var targetNameScope = ContainingObject ?? AssociatedFrameworkElement;
                var scaleTransformName = NameScopeHelper.FindElementName(transform, targetNameScope);
                if (scaleTransformName == null)
                {
                    // Registers the layout scale transform under the element name plus LayoutScale
                    // when it has no name in the scope yet.
                    scaleTransformName = AssociatedFrameworkElement.Name + "LayoutScale";
                    targetNameScope.RegisterName(scaleTransformName, transform);
                }

                var pt = new ParallelTimeline();

                if (scaleX != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    dua.KeyFrames.Add(scaleXEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)scaleX, KeyTime.Uniform, scaleXEasingFunction) : new LinearDoubleKeyFrame((double)scaleX, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(ScaleTransform.ScaleX)"));
                    Storyboard.SetTargetName(dua, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        dua.Completed += (s, e) => transform.ScaleX = (double)scaleX;
                    }

                    pt.Children.Add(dua);
                }

                if (scaleY != null)
                {
                    var dua = new DoubleAnimationUsingKeyFrames();

                    dua.KeyFrames.Add(scaleYEasingFunction != null ? (DoubleKeyFrame)new EasingDoubleKeyFrame((double)scaleY, KeyTime.Uniform, scaleYEasingFunction) : new LinearDoubleKeyFrame((double)scaleY, KeyTime.Uniform));
                    dua.Duration = duration;
                    dua.FillBehavior = fillBehavior;
                    Storyboard.SetTargetProperty(dua, new PropertyPath("(ScaleTransform.ScaleY)"));
                    Storyboard.SetTargetName(dua, scaleTransformName);

                    //We should manually change ScaleX and ScaleY's value
                    if (fillBehavior == FillBehavior.Stop)
                    {
                        // Persists the final ScaleY on the layout transform for the Stop case.
                        dua.Completed += (s, e) => transform.ScaleY = (double)scaleY;
                    }

                    pt.Children.Add(dua);
                }

                if (pt.Children.Count > 0)
                {
                    Add(pt);
                }
            }

            return this;
        }

        #endregion Public Methods

        #region Collection Interface Implementation

        /// <summary>
        /// Every single timeline added to the list is aimed at the element by name; nested children
        /// that set their own target name still win over this.
        /// </summary>
        public override void Add(Timeline item)
        {
            Storyboard.SetTargetName(item, AssociatedFrameworkElementName);
            base.Add(item);
        }

        /// <summary>
        /// Stamps the element name on each timeline before handing the batch to the base list.
        /// </summary>
        public override void AddRange(IEnumerable<Timeline> collection)
        {
            var targetName = AssociatedFrameworkElementName;
            foreach (var item in collection)
            {
                Storyboard.SetTargetName(item, targetName);
            }
            base.AddRange(collection);
        }

        /// <summary>
        /// Same targeting rule as Add, applied before inserting at the given index.
        /// </summary>
        public override void Insert(int index, Timeline item)
        {
            Storyboard.SetTargetName(item, AssociatedFrameworkElementName);
            base.Insert(index, item);
        }

        /// <summary>
        /// Stamps the element name on every timeline in the batch before inserting them at the
        /// index.
        /// </summary>
        public override void InsertRange(int index, IEnumerable<Timeline> collection)
        {
            var targetName = AssociatedFrameworkElementName;
            foreach (var item in collection)
            {
                Storyboard.SetTargetName(item, targetName);
            }
            base.InsertRange(index, collection);
        }

        #endregion Collection Interface Implementation
    }
}
