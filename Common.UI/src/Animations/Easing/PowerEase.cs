/*
 * Supplies a WPF easing curve that raises normalized time to a configurable power. The base class
 * derives the ease-out and ease-in-out modes from EaseInCore. Freezable cloning depends on
 * CreateInstanceCore returning a fresh PowerEase.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Animations.Easing
{
    public sealed class PowerEase : EasingFunctionBase
    {
        #region Constructors
        public PowerEase()
        {
        }
        #endregion

        #region Dependency properties
        [Description("Specifies the power of the easing function.")]
        public static readonly DependencyProperty PowerProperty = DependencyProperty.Register("Power", typeof(double), typeof(PowerEase), new PropertyMetadata(2.0));

        [Description("Specifies the power of the easing function.")]
        public double Power
        {
            get => (double)GetValue(PowerProperty);
            set => SetValue(PowerProperty, value);
        }
        #endregion

        #region Freezable
        protected override Freezable CreateInstanceCore() => new PowerEase();
        #endregion

        #region EasingFunctionBase
        protected override double EaseInCore(double normalizedTime)
        {
            // Negative powers are clamped to zero, which makes the curve a constant 1 instead of
            // diverging near time 0. With the default of 2, time 0.5 eases to 0.25.
            var power = Math.Max(0.0, Power);

            return Math.Pow(normalizedTime, power);
        }
        #endregion
    }
}
