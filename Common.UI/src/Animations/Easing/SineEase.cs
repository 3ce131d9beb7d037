/*
 * Supplies a sine-shaped ease-in curve that the base class mirrors for the other easing modes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Animations.Easing
{
    public sealed class SineEase : EasingFunctionBase
    {
        #region Constructors
        public SineEase()
        {
        }
        #endregion

        #region Freezable
        protected override Freezable CreateInstanceCore() => new SineEase();
        #endregion

        #region EasingFunctionBase
        /// <summary>
        /// Time 0 gives 1 - sin(π/2) = 0, time 1 gives 1 - sin 0 = 1, and time 0.5 gives about
        /// 0.29.
        /// </summary>
        protected override double EaseInCore(double normalizedTime) => 1.0 - Math.Sin(Math.PI / 2.0 * (1.0 - normalizedTime));
        #endregion
    }
}
