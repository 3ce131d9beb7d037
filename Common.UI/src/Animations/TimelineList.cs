using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using Common.Helpers;

namespace Common.Animations
{
    /// <summary>
    /// Ordered list of animation steps played through one Storyboard. Begin plays all steps
    /// together; BeginSequential starts each step when the previous one ends. The fluent methods
    /// return this same instance, so steps can be chained.
    /// </summary>
    public class TimelineList
    {
        #region Fields

        private readonly List<Timeline> timelines = new List<Timeline>();

        #endregion Fields

        #region Public properties

        /// <summary>
        /// The element whose name scope resolves the steps' target names when the storyboard
        /// begins.
        /// </summary>
        public FrameworkElement ContainingObject { get; set; }

        #endregion Public properties

        #region Public Methods

        public TimelineList ApplyCustomTimeline(Timeline timeline, PropertyPath targetProperty = null, EventHandler onCompleted = null)
        {
            if (targetProperty != null)
            {
                Storyboard.SetTargetProperty(timeline, targetProperty);
            }

            if (onCompleted != null)
            {
                timeline.Completed += onCompleted;
            }

            Add(timeline);

            return this;
        }

        public TimelineList Wait(int millisecondsDuration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return Wait(new Duration(TimeSpan.FromMilliseconds(millisecondsDuration)), fillBehavior);
        }

        /// <summary>
        /// An empty step that only takes time, so in a sequential run the next step starts later.
        /// </summary>
        public TimelineList Wait(Duration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            Add(new ParallelTimeline { Duration = duration, FillBehavior = fillBehavior });

            return this;
        }

        /// <summary>
        /// Starts all steps at once; onCompleted runs when the longest one has ended.
        /// </summary>
        public void Begin(EventHandler onCompleted = null)
        {
            var storyboard = new Storyboard();
            foreach (var timeline in timelines)
            {
                storyboard.Children.Add(timeline);
            }

            BeginStoryboard(storyboard, onCompleted);
        }

        /// <summary>
        /// Starts each step when the one before it ends: every step is wrapped in a group that
        /// begins at the summed end times of the steps before it, so the steps themselves are not
        /// changed. onCompleted runs when the last step has ended.
        /// </summary>
        public void BeginSequential(EventHandler onCompleted = null)
        {
            var storyboard = new Storyboard();
            var offset = TimeSpan.Zero;
            foreach (var timeline in timelines)
            {
                var step = new ParallelTimeline { BeginTime = offset };
                step.Children.Add(timeline);
                storyboard.Children.Add(step);
                offset += AnimationHelper.GetDuration(step);
            }

            BeginStoryboard(storyboard, onCompleted);
        }

        #endregion Public Methods

        #region Collection Interface Implementation

        public virtual void Add(Timeline item)
        {
            timelines.Add(item);
        }

        public virtual void AddRange(IEnumerable<Timeline> collection)
        {
            timelines.AddRange(collection);
        }

        public virtual void Insert(int index, Timeline item)
        {
            timelines.Insert(index, item);
        }

        public virtual void InsertRange(int index, IEnumerable<Timeline> collection)
        {
            timelines.InsertRange(index, collection);
        }

        #endregion Collection Interface Implementation

        #region Private Methods

        private void BeginStoryboard(Storyboard storyboard, EventHandler onCompleted)
        {
            if (onCompleted != null)
            {
                storyboard.Completed += onCompleted;
            }

            storyboard.Begin(ContainingObject);
        }

        #endregion Private Methods
    }
}
