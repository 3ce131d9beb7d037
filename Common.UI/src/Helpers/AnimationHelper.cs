/*
 * Computes how long a timeline runs. A group with no explicit duration takes the latest end time
 * among its children, and GetDuration and GetMaxEndTime call each other to handle nested groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Helpers
{
    public sealed class AnimationHelper
    {
        #region Constructors
        public AnimationHelper()
        {
        }
        #endregion

        #region Methods
        public static TimeSpan GetDuration(Timeline timeline)
        {
            var duration = timeline.Duration;

            // An explicit TimeSpan wins. Forever timelines, and timelines with Automatic duration
            // that are not groups, count as zero.
            return duration.HasTimeSpan 
                ? duration.TimeSpan 
                : duration != Duration.Forever && timeline is TimelineGroup timelineGroup && timelineGroup.Children != null
                    ? GetMaxEndTime(timelineGroup.Children)
                    : TimeSpan.Zero;
        }

        public static TimeSpan GetMaxEndTime(IList<Timeline> collection)
        {
            var maxTime = TimeSpan.Zero;

            for (var i = 0; i < collection.Count; i++)
            {
                var beginTime = collection[i].BeginTime;

                // Children with a null BeginTime are skipped. A child that begins at 2s and lasts
                // 3s contributes an end time of 5s.
                if (beginTime != null)
                {
                    var endTime = GetDuration(collection[i]).Add(beginTime.Value);

                    if (endTime > maxTime)
                    {
                        maxTime = endTime;
                    }
                }
            }

            return maxTime;
        }
        #endregion
    }
}
