/*
 * Drives a timed colored glow on WPF elements through the attached GlowState property. OK, Warning
 * and Error give the element a lime, orange or red DropShadowEffect and run a pulse that holds the
 * blur radius at 20 for 500 ms, then fades it to 0 by 750 ms. Hint runs the same pulse five times
 * in deep sky blue, and SingleHint runs it once. When a pulse completes, its handler removes the
 * storyboard and sets the state back to None, which clears the effect through the same change
 * callback. Each storyboard is a static shared by all elements and is retargeted before every
 * Begin.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Glow
{
    public static class State
    {
        /// <summary>
        /// Binds two-way by default, so the automatic reset to None flows back to a bound source.
        /// The callback fires only when the value changes, so setting the same state again does not
        /// restart a glow.
        /// </summary>
        public static readonly DependencyProperty GlowStateProperty = 
            DependencyProperty.RegisterAttached("GlowState", typeof(GlowState),
            typeof(State), new FrameworkPropertyMetadata(GlowState.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGlowStateChanged));

        /// <summary>
        /// All three storyboards are built during class initialization, and their Completed
        /// handlers run for every element that plays them.
        /// </summary>
        private static readonly Storyboard _storyboardGlow = InitGlow();
        private static readonly Storyboard _storyboardHint = InitHint();
        private static readonly Storyboard _storyboardSingleHint = InitSingleHint();

        private static Storyboard InitGlow()
        {
            // The keyframe at 0 ms sets the blur to 20 at once, overriding the effect's starting
            // value of 0. The blur holds until 500 ms and then eases to 0 at 750 ms.
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames = new DoubleKeyFrameCollection()
                {
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))),
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))),
                    new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))),
                }
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("(Effect).(DropShadowEffect.BlurRadius)"));
            // With FillBehavior.Stop, the animated value is dropped when the run ends instead of
            // staying on the final frame.
            var storyboardGlow = new Storyboard
            {
                FillBehavior = FillBehavior.Stop,
                Children = { animation }
            };
            // Completion is what returns the element to None; without this handler the state would
            // stay at OK, Warning or Error.
            storyboardGlow.Completed += StoryboardGlowCompleted;

            animation.Freeze();
            return storyboardGlow;
        }

        private static Storyboard InitHint()
        {
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames = new DoubleKeyFrameCollection()
                {
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))),
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))),
                    new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))),
                }
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("(Effect).(DropShadowEffect.BlurRadius)"));
            // Five repeats of the 750 ms pulse, so Completed fires after about 3750 ms.
            var storyboardHint = new Storyboard
            {
                FillBehavior = FillBehavior.Stop,
                RepeatBehavior = new RepeatBehavior(5),
                Children = { animation }
            };
            storyboardHint.Completed += StoryboardHintCompleted;

            animation.Freeze();
            return storyboardHint;
        }

        /// <summary>
        /// Same single pulse as InitGlow, but with its own Completed handler, used only for
        /// SingleHint.
        /// </summary>
        private static Storyboard InitSingleHint()
        {
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames = new DoubleKeyFrameCollection()
                {
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))),
                    new EasingDoubleKeyFrame(20, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))),
                    new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))),
                }
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("(Effect).(DropShadowEffect.BlurRadius)"));
            var storyboardSingleHint = new Storyboard
            {
                FillBehavior = FillBehavior.Stop,
                Children = { animation }
            };

            storyboardSingleHint.Completed += StoryboardSingleHintCompleted;

            animation.Freeze();
            return storyboardSingleHint;
        }

        private static void StoryboardGlowCompleted(object sender, EventArgs e)
        {
            // The sender is the storyboard's clock. Its timeline carries the target recorded with
            // Storyboard.SetTarget before Begin, which identifies the element that finished.
            var element = (FrameworkElement)Storyboard.GetTarget(((ClockGroup)sender).Timeline);
            _storyboardGlow.Remove(element);
            // Goes through OnGlowStateChanged, whose None case clears the effect.
            SetGlowState(element, GlowState.None);
        }

        private static void StoryboardHintCompleted(object sender, EventArgs e)
        {
            // Same reset as the glow handler, run once after all five hint repeats.
            var element = (FrameworkElement)Storyboard.GetTarget(((ClockGroup)sender).Timeline);
            _storyboardHint.Remove(element);
            SetGlowState(element, GlowState.None);
        }
        private static void StoryboardSingleHintCompleted(object sender, EventArgs e)
        {
            var element = (FrameworkElement)Storyboard.GetTarget(((ClockGroup)sender).Timeline);
            _storyboardSingleHint.Remove(element);
            SetGlowState(element, GlowState.None);
        }

        /// <summary>
        /// Hint and SingleHint use the same color and differ only in how many times the pulse
        /// repeats.
        /// </summary>
        public enum GlowState
        {
            None,
            OK,
            Error,
            Hint,
            SingleHint,
            Warning
        }

        public static GlowState GetGlowState(DependencyObject obj)
        {
            return (GlowState)obj.GetValue(GlowStateProperty);
        }

        public static void SetGlowState(DependencyObject obj, GlowState value)
        {
            obj.SetValue(GlowStateProperty, value);
        }

        private static void OnGlowStateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the owner is not a FrameworkElement.
            var element = (FrameworkElement)sender;
            switch ((GlowState)e.NewValue)
            {
                case GlowState.None:
                    // Removes the local effect set by any colored state.
                    element.ClearValue(FrameworkElement.EffectProperty);
                    break;
                case GlowState.OK:
                    // Each colored state installs a fresh effect with blur 0 and no offset, so
                    // only the animated blur makes the glow visible.
                    element.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.Lime,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    // Records this element so the Completed handler can find it; the shared
                    // storyboard keeps only the most recent target.
                    Storyboard.SetTarget(_storyboardGlow, element);
                    // Passing true makes the run controllable, which the Remove call in the
                    // Completed handler needs.
                    _storyboardGlow.Begin(element, true);
                    break;
                case GlowState.Warning:
                    element.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.Orange,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    Storyboard.SetTarget(_storyboardGlow, element);
                    _storyboardGlow.Begin(element, true);
                    break;
                case GlowState.Error:
                    element.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.Red,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    Storyboard.SetTarget(_storyboardGlow, element);
                    _storyboardGlow.Begin(element, true);
                    break;
                case GlowState.Hint:
                    element.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.DeepSkyBlue,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    Storyboard.SetTarget(_storyboardHint, element);
                    // Runs the five-repeat storyboard, so the blue pulse shows five times before
                    // the state resets.
                    _storyboardHint.Begin(element, true);
                    break;
                case GlowState.SingleHint:
                    element.SetValue(FrameworkElement.EffectProperty, new DropShadowEffect
                    {
                        Color = Colors.DeepSkyBlue,
                        BlurRadius = 0,
                        ShadowDepth = 0
                    });
                    Storyboard.SetTarget(_storyboardSingleHint, element);
                    // Runs one blue pulse, then resets to None through
                    // StoryboardSingleHintCompleted.
                    _storyboardSingleHint.Begin(element, true);
                    break;
            }
        }
    }
}
