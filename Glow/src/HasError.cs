/*
 * Lets any FrameworkElement show an error state through the attached HasError flag. Setting the
 * flag to true gives the element a red DropShadowEffect and starts one shared storyboard that
 * grows the shadow's blur radius from 0 to 10 over 100 ms. Setting it back to false clears the
 * effect and removes that storyboard from the element.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Glow
{
    /// <summary>
    /// Provides a DependencyProperty that allows an element 
    /// to show its error state in a classic fashion.
    /// </summary>
    public static class HasError
    {
        /// <summary>
        /// Defaults to false. The change callback runs only when the value differs, so setting true
        /// twice does not restart the animation.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty = 
            DependencyProperty.RegisterAttached("HasError", typeof(bool), 
                typeof(HasError), new FrameworkPropertyMetadata(false, OnHasErrorChanged));
        /// <summary>
        /// Built once and shared by every element; Begin and Remove are keyed by the element passed
        /// to them.
        /// </summary>
        private static readonly Storyboard _storyboardHasError = InitError();

        private static Storyboard InitError()
        {
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames = new DoubleKeyFrameCollection()
                {
                    new EasingDoubleKeyFrame(10, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100))),
                }
            };

            // The path goes through the element's Effect, so it resolves only after
            // OnHasErrorChanged has installed a DropShadowEffect.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Effect).(DropShadowEffect.BlurRadius)"));
            var storyboardHasError = new Storyboard();
            storyboardHasError.Children.Add(animation);

            animation.Freeze();
            return storyboardHasError;
        }

        public static bool GetHasError(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasErrorProperty);
        }

        public static void SetHasError(DependencyObject obj, bool value)
        {
            obj.SetValue(HasErrorProperty, value);
        }

        private static void OnHasErrorChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Owners that are not FrameworkElements are ignored.
            if (sender is FrameworkElement fe && e.NewValue is bool hasError)
            {
                if (hasError)
                {
                    fe.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.Red,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    // The default fill holds the final blur of 10, and true makes the run
                    // controllable so Remove can stop it later.
                    _storyboardHasError.Begin(fe, true);
                }
                else
                {
                    fe.ClearValue(FrameworkElement.EffectProperty);
                    _storyboardHasError.Remove(fe);
                }
            }
        }
    }
}
