using System.Windows;

namespace Common.Animations
{
    public static class ControlAnimationExtender
    {
        #region Methods

        /// <summary>
        /// Starts an empty step list pinned to the element; the storyboard begins on the element,
        /// so its target names resolve in the element's name scope. The element must be named
        /// there.
        /// </summary>
        public static PinnedToElementTimelineList CreateAnimationList(this FrameworkElement frameworkElement)
        {
            return new PinnedToElementTimelineList(frameworkElement) { ContainingObject = frameworkElement };
        }

        #endregion
    }
}
