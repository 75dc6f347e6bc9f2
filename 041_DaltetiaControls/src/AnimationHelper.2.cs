/*
 * Animates a double-valued dependency property from its current value to a target. When the
 * timeline completes, it stores the final value as the property's own value and removes the
 * animation, so the result persists.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Daltetia.Controls
{
    public static class AnimationHelper
    {
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
        {
            StartAnimation(
                animatableElement: animatableElement,
                dependencyProperty: dependencyProperty,
                toValue: toValue,
                animationDurationSeconds: animationDurationSeconds,
                completedEvent: null);
        }

        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty , double toValue, double animationDurationSeconds, EventHandler completedEvent)
        {
            // The property must hold a double or this cast throws. Starting from the current
            // animated value lets a new call continue from a running animation.
            double fromValue = (double)animatableElement.GetValue(dependencyProperty);
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = fromValue,
                To = toValue,
                Duration = TimeSpan.FromSeconds(animationDurationSeconds),
            };
            animation.Completed += (sender, e) =>
            {
                // While the ended animation still holds its end value, GetValue returns that
                // value, so it is stored before the animation is removed. Cancelling first would
                // snap back to the base value.
                animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                AnimationHelper.CancelAnimation(animatableElement, dependencyProperty);
                completedEvent?.Invoke(sender, e);
            };
            animation.Freeze();
            animatableElement.BeginAnimation(dependencyProperty, animation);
        }

        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
