/*
 * Animates a double-valued dependency property from its current value to a target value over a
 * given number of seconds, then keeps the end value once the animation completes. The short
 * overload runs with no completion callback, and CancelAnimation removes an animation from the
 * property.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;


namespace Daltetia.Controls;


public static class AnimationHelper
{
    public static void StartAnimation(
        UIElement animatableElement,
        DependencyProperty dependencyProperty,
        double toValue,
        double animationDurationSeconds)
    {
        StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
    }

    public static void StartAnimation(
        UIElement animatableElement,
        DependencyProperty dependencyProperty,
        double toValue, double animationDurationSeconds,
        EventHandler completedEvent)
    {
        // The cast requires the property to hold a double, so any other property type throws here.
        var from = (double)animatableElement.GetValue(dependencyProperty);

        var dbAnimation = new DoubleAnimation
        {
            From = from,
            To = toValue,
            Duration = TimeSpan.FromSeconds(animationDurationSeconds)
        };

        // The end value is written as the local value before the animation is removed, so the
        // property stays at toValue rather than dropping back to its earlier base value; the
        // caller's callback runs last.
        dbAnimation.Completed += (sender, e) =>
        {
            // preserve the last value as local.
            animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
            CancelAnimation(animatableElement, dependencyProperty);
            completedEvent?.Invoke(sender, e);
        };

        dbAnimation.Freeze();

        animatableElement.BeginAnimation(dependencyProperty, dbAnimation);
    }

    public static void CancelAnimation(
        UIElement animatableElement,
        DependencyProperty dependencyProperty)
    {
        // Passing null clears any animation on the property, which then shows its base value
        // again.
        animatableElement.BeginAnimation(dependencyProperty, null);
    }
}
