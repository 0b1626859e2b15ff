/*
 * Builds WPF animations for flips, scaling, slides, width changes, rotation, fades, colour
 * changes, shakes and flashes. Most builders put a new transform on the element's RenderTransform,
 * replacing whatever was there, and reach it through property paths that are resolved only when
 * the storyboard begins, so nothing else should replace that transform in between. The prepare
 * methods return unstarted storyboards or bare animations for the caller to begin or combine,
 * while ApplyFadeAnimation, applyShakeAnimationBoard and applyFlashAnimation begin at once. Flip,
 * shake and flash continue from Completed handlers, which start further storyboards for their
 * later phases.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Telrato.UI.Utils
{
    public class AnimationUtils
    {
        /// <summary>
        /// Flips obj about its vertical centre line by scaling X from 1 to 0 and back to 1, each
        /// half lasting partDuration ms, with cubic ease-in then ease-out. The returned storyboard
        /// holds only the first half, and the caller must Begin it.
        /// </summary>
        public static Storyboard PrepareFlipAnimationStoryBoard(FrameworkElement obj, Action prepareNextSide, long partDuration)
        {
            obj.RenderTransform = new ScaleTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            var sb = new Storyboard();

            var firstPartAnim = new DoubleAnimation();
            var secondPartAnim = new DoubleAnimation();
            firstPartAnim.AutoReverse = false;
            secondPartAnim.AutoReverse = false;

            firstPartAnim.EasingFunction = getDefaultEasingWithMode(EasingMode.EaseIn);
            secondPartAnim.EasingFunction = getDefaultEasingWithMode(EasingMode.EaseOut);

            //add onComplete to start off second part and start next page
            firstPartAnim.Completed += (sender, e) => {
                // prepareNextSide runs while the element is edge-on at scale 0, so a content swap
                // is not seen; the second half then runs in its own storyboard, making the flip
                // last 2 × partDuration, e.g. 300 ms for 150.
                prepareNextSide();
                var innerStoryBoard = new Storyboard();
                innerStoryBoard.Children.Add(secondPartAnim);
                innerStoryBoard.Begin();
            };

            firstPartAnim.Duration = TimeSpan.FromMilliseconds(partDuration);
            secondPartAnim.Duration = TimeSpan.FromMilliseconds(partDuration);
            firstPartAnim.From = 1.0;
            firstPartAnim.To = 0.0;
            secondPartAnim.From = 0.0;
            secondPartAnim.To = 1.0;
            sb.Children.Add(firstPartAnim);

            // Both halves target the ScaleTransform installed above; if obj.RenderTransform is
            // replaced before they begin, the ScaleX path no longer finds a ScaleX to animate.
            Storyboard.SetTarget(firstPartAnim, obj);
            Storyboard.SetTarget(secondPartAnim, obj);
            Storyboard.SetTargetProperty(firstPartAnim, new PropertyPath(TRANSFORM_SCALE_X));
            Storyboard.SetTargetProperty(secondPartAnim, new PropertyPath(TRANSFORM_SCALE_X));

            return sb;
        }

        /// <summary>
        /// Scales obj uniformly from `from` to `to` on both axes with one shared, optional easing,
        /// e.g. 0.8 to 1.0 for a grow-in; the storyboard is returned unstarted.
        /// </summary>
        public static Storyboard PrepareScaleAnimationStoryBoard(FrameworkElement obj, double from, double to, long durationMillis, EasingFunctionBase easing)
        {
            // The new ScaleTransform discards any earlier transform on obj, and the relative
            // origin (0.5, 0.5) keeps the scaling centred on the element.
            obj.RenderTransform = new ScaleTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            var sb = new Storyboard();
            var xAnim = new DoubleAnimation();
            var yAnim = new DoubleAnimation();
            xAnim.AutoReverse = false;
            yAnim.AutoReverse = false;

            if (easing != null)
            {
                xAnim.EasingFunction = easing;
                yAnim.EasingFunction = easing;
            }

            xAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);
            yAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            xAnim.To = to;
            yAnim.To = to;
            xAnim.From = from;
            yAnim.From = from;

            sb.Children.Add(xAnim);
            sb.Children.Add(yAnim);

            Storyboard.SetTarget(xAnim, obj);
            Storyboard.SetTarget(yAnim, obj);
            Storyboard.SetTargetProperty(xAnim, new PropertyPath(TRANSFORM_SCALE_X));
            Storyboard.SetTargetProperty(yAnim, new PropertyPath(TRANSFORM_SCALE_Y));

            return sb;
        }

        //Y
        public static Storyboard prepareSlideOutAnimationBoard(UIElement obj, bool slideOut, double from, double to, long durationMillis, EasingFunctionBase easing, EventHandler onComplete)
        {
            // Moves obj vertically from `from` to `to` on a new TranslateTransform; onComplete is
            // attached to the animation itself, so it fires when the movement ends.
            obj.RenderTransform = new TranslateTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            //page slide out storyboard
            var sb = new Storyboard();
            var slideOutAnim = new DoubleAnimation();
            slideOutAnim.AutoReverse = false;

            if (easing != null)
            {
                slideOutAnim.EasingFunction = easing;
            }

            slideOutAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            slideOutAnim.To = to;
            slideOutAnim.From = from;
            slideOutAnim.Completed += onComplete;

            sb.Children.Add(slideOutAnim);

            Storyboard.SetTarget(slideOutAnim, obj);
            Storyboard.SetTargetProperty(slideOutAnim, new PropertyPath(TRANSFORM_TRANSLATE_Y));
            return sb;
        }

        /// <summary>
        /// Key-frame vertical slide: one frame at time 0 holding `from` and one at durationMillis
        /// holding `to`, so 300 to 0 over 400 ms moves the element up into place.
        /// </summary>
        public static Storyboard prepareSlideAnimationBoard(UIElement obj, bool slideOut, double from, double to, long durationMillis, EasingFunctionBase easing, EventHandler onComplete)
        {

            var sb = new Storyboard();

            var slideOutAnim = new DoubleAnimationUsingKeyFrames();
            // The qualified path is only stored here and resolved at Begin, when the
            // TranslateTransform assigned below is in place, so setting it first works.
            Storyboard.SetTargetProperty(slideOutAnim, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            Storyboard.SetTarget(slideOutAnim, obj);

            if(onComplete!=null)
                slideOutAnim.Completed += onComplete;

            obj.RenderTransform = new TranslateTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            var frame1 = new EasingDoubleKeyFrame();
            frame1.KeyTime = new TimeSpan(0);
            if (easing != null)
                frame1.EasingFunction = easing;
            frame1.Value = from;

            var frame2 = new EasingDoubleKeyFrame();
            if (easing != null)
                frame2.EasingFunction = easing;
            // Easing on this frame shapes the whole move from `from` to `to`, since a key frame's
            // easing governs the segment that ends at it.
            frame2.KeyTime = TimeSpan.FromMilliseconds(durationMillis);
            frame2.Value = to;


            slideOutAnim.KeyFrames.Add(frame1);
            slideOutAnim.KeyFrames.Add(frame2);

            sb.Children.Add(slideOutAnim);

            return sb;
        }

        /// <summary>
        /// Same key-frame slide as prepareSlideAnimationBoard but along X, so a `from` of -200 with
        /// `to` 0 brings the element in from the left.
        /// </summary>
        public static Storyboard prepareSlideFromLeftAnimationBoard(UIElement obj, bool slideOut, double from, double to, long durationMillis, EasingFunctionBase easing, EventHandler onComplete)
        {

            var sb = new Storyboard();

            var slideOutAnim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(slideOutAnim, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTarget(slideOutAnim, obj);

            if (onComplete != null)
                slideOutAnim.Completed += onComplete;

            obj.RenderTransform = new TranslateTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            var frame1 = new EasingDoubleKeyFrame();
            frame1.KeyTime = new TimeSpan(0);
            if (easing != null)
                frame1.EasingFunction = easing;
            frame1.Value = from;

            var frame2 = new EasingDoubleKeyFrame();
            if (easing != null)
                frame2.EasingFunction = easing;
            frame2.KeyTime = TimeSpan.FromMilliseconds(durationMillis);
            frame2.Value = to;


            slideOutAnim.KeyFrames.Add(frame1);
            slideOutAnim.KeyFrames.Add(frame2);

            sb.Children.Add(slideOutAnim);

            return sb;
        }


        /// <summary>
        /// Animates the layout Width itself rather than a render transform, so neighbouring
        /// elements reflow while it changes. "Width" is resolved on obj at Begin, so obj must have
        /// a Width property, as a FrameworkElement does.
        /// </summary>
        public static Storyboard prepareSlideWidthAnimationBoard(UIElement obj, double from, double to, long durationMillis, EasingFunctionBase easing, EventHandler onComplete)
        {
            var sb = new Storyboard();
            var slideOutAnim = new DoubleAnimation();
            slideOutAnim.AutoReverse = false;

            slideOutAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            slideOutAnim.To = to;
            slideOutAnim.From = from;

            Storyboard.SetTarget(slideOutAnim, obj);
            Storyboard.SetTargetProperty(slideOutAnim, new PropertyPath("Width"));

            if (onComplete != null)
            {
                slideOutAnim.Completed += onComplete;
            }
            if (easing != null)
            {
                slideOutAnim.EasingFunction = easing;
            }

            sb.Children.Add(slideOutAnim);

            return sb;
        }

        /// <summary>
        /// Rotates obj about its centre on a new RotateTransform from `from` to `to` degrees
        /// through two key frames, e.g. 0 to 360 for one full turn; returned unstarted.
        /// </summary>
        public static Storyboard prepareRotateAnimationBoard(UIElement obj, double from, double to, long durationMillis, EasingFunctionBase easing, EventHandler onComplete)
        {

            var sb = new Storyboard();

            var rotateAnim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(rotateAnim, new PropertyPath(TRANSFORM_ANGLE));
            Storyboard.SetTarget(rotateAnim, obj);

            if (onComplete != null)
                rotateAnim.Completed += onComplete;

            obj.RenderTransform = new RotateTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);

            var frame1 = new EasingDoubleKeyFrame();
            frame1.KeyTime = new TimeSpan(0);
            if (easing != null)
                frame1.EasingFunction = easing;
            frame1.Value = from;

            var frame2 = new EasingDoubleKeyFrame();
            if (easing != null)
                frame2.EasingFunction = easing;
            frame2.KeyTime = TimeSpan.FromMilliseconds(durationMillis);
            frame2.Value = to;


            rotateAnim.KeyFrames.Add(frame1);
            rotateAnim.KeyFrames.Add(frame2);

            sb.Children.Add(rotateAnim);

            return sb;
        }

        /// <summary>
        /// Each call makes a new CubicEase, so no two animations share or change one easing
        /// instance.
        /// </summary>
        public static EasingFunctionBase getDefaultEasingWithMode(EasingMode mode)
        {
            var ease = new CubicEase();
            ease.EasingMode = mode;

            return ease;
        }

        /// <summary>
        /// Returns a bare Opacity animation, 300 ms unless given, with its target set but not
        /// placed in a storyboard; applyFlashAnimation adds it to its own.
        /// </summary>
        public static DoubleAnimation PrepareFadeAnimation(
            UIElement obj, double from, double to, long durationMillis = 300, EasingFunctionBase easing = null)
        {
            var anim = new DoubleAnimation();
            anim.AutoReverse = false;

            anim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            anim.To = to;
            anim.From = from;

            Storyboard.SetTarget(anim, obj);
            Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));

            if (easing != null)
            {
                anim.EasingFunction = easing;
            }

            return anim;
        }

        /// <summary>
        /// Unlike PrepareFadeAnimation, this makes its own storyboard, always uses cubic
        /// ease-in-out and starts at once; completed, when given, runs after the fade ends.
        /// </summary>
        public static void ApplyFadeAnimation(UIElement obj, double from, double to, long durationMillis, EventHandler completed = null)
        {
            Storyboard sb = new Storyboard();
            DoubleAnimation anim = new DoubleAnimation();
            anim.AutoReverse = false;

            anim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            anim.To = to;
            anim.From = from;
            if (completed != null) anim.Completed += completed;

            Storyboard.SetTarget(anim, obj);
            Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));

            anim.EasingFunction = getDefaultEasingWithMode(EasingMode.EaseInOut);

            sb.Children.Add(anim);
            sb.Begin();
        }

        /// <summary>
        /// Makes a ColorAnimation of 170 ms by default with only its target element set; it is
        /// returned unstarted and outside any storyboard.
        /// </summary>
        public static ColorAnimation PrepareBackColorAnimation(
            UIElement obj, Color from, Color to, long durationMillis = 170, EasingFunctionBase easing = null)
        {
            var anim = new ColorAnimation();
            anim.AutoReverse = false;

            anim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            anim.To = to;
            anim.From = from;

            Storyboard.SetTarget(anim, obj);

            if (easing != null)
            {
                anim.EasingFunction = easing;
            }

            return anim;
        }

        /// <summary>
        /// Scales obj on both axes from `from` to `to` while moving it vertically from fromY to
        /// toY, all with one duration and easing; 1 to 0.9 with 0 to -20 shrinks it to 90% as it
        /// rises 20 units.
        /// </summary>
        public static Storyboard prepareScaleTranslateBoard(
            UIElement obj, double from, double to, double fromY, double toY, bool shrink, double baseWidth, long durationMillis, EasingFunctionBase easing)
        {
            var sb = new Storyboard();

            var scaleXAnim = new DoubleAnimation();

            // The group order is relied on: the paths below address the scale as Children[0] and
            // the translation as Children[1], so putting another transform first would retarget
            // them.
            var tg = new TransformGroup();
            var scale = new ScaleTransform();
            scale.CenterX = .5;
            scale.CenterY = .5;
            tg.Children.Add(scale);
            tg.Children.Add(new TranslateTransform());
            obj.RenderTransform = tg;

            scaleXAnim.AutoReverse = false;

            scaleXAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            scaleXAnim.To = to;
            scaleXAnim.From = from;

            Storyboard.SetTarget(scaleXAnim, obj);

            Storyboard.SetTargetProperty(scaleXAnim, new PropertyPath("RenderTransform.Children[0].ScaleX"));


            var scaleYAnim = new DoubleAnimation();
            scaleYAnim.AutoReverse = false;

            scaleYAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            scaleYAnim.To = to;
            scaleYAnim.From = from;
            Storyboard.SetTarget(scaleYAnim, obj);


            Storyboard.SetTargetProperty(scaleYAnim, new PropertyPath("RenderTransform.Children[0].ScaleY"));




            if (easing != null)
            {
                scaleXAnim.EasingFunction = easing;
                scaleYAnim.EasingFunction = easing;
            }

            sb.Children.Add(scaleXAnim);
            sb.Children.Add(scaleYAnim);


            var translateAnim = new DoubleAnimation();
            translateAnim.AutoReverse = false;

            translateAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);

            translateAnim.To = toY;
            translateAnim.From = fromY;
            Storyboard.SetTarget(translateAnim, obj);
            Storyboard.SetTargetProperty(translateAnim, new PropertyPath("RenderTransform.Children[1].Y"));

            sb.Children.Add(translateAnim);

            if (easing != null)
                translateAnim.EasingFunction = easing;

            return sb;
        }

        /// <summary>
        /// These short paths resolve against whatever obj.RenderTransform is at Begin, so they work
        /// only while it is a ScaleTransform (ScaleX, ScaleY) or a TranslateTransform (X, Y).
        /// </summary>
        private const string TRANSFORM_SCALE_X = "RenderTransform.ScaleX";


        private const string TRANSFORM_SCALE_Y = "RenderTransform.ScaleY";

        private const string TRANSFORM_TRANSLATE_Y = "RenderTransform.Y";
        private const string TRANSFORM_TRANSLATE_X = "RenderTransform.X";

        /// <summary>
        /// Type-qualified path that reads Angle only from a RotateTransform.
        /// </summary>
        private const string TRANSFORM_ANGLE = "(UIElement.RenderTransform).(RotateTransform.Angle)";


        /// <summary>
        /// Shakes obj by ±14 units and starts at once; each leg lasts durationMillis, and its
        /// Completed handler starts the next leg in the other direction with times lowered by one.
        /// The leg launched from the times = 0 leg is the last and returns to 0, so there are times
        /// + 2 legs: times 1 starting left gives 14→-14, -14→14, 14→0.
        /// </summary>
        public static Storyboard applyShakeAnimationBoard(FrameworkElement obj, int times, bool startingLeft, long durationMillis, bool end)
        {

            var sb = new Storyboard();
            var slidehorizontalAnim = new DoubleAnimation();
            slidehorizontalAnim.AutoReverse = false;

            slidehorizontalAnim.Duration = TimeSpan.FromMilliseconds(durationMillis);
            obj.RenderTransform = new TranslateTransform();
            obj.RenderTransformOrigin = new Point(0.5, 0.5);


            // With end set the leg stops at rest (0) instead of on the opposite side.
            slidehorizontalAnim.To = end ? 0 : startingLeft?-14:14;
            slidehorizontalAnim.From =  startingLeft ? 14 : -14;

            Storyboard.SetTarget(slidehorizontalAnim, obj);
            Storyboard.SetTargetProperty(slidehorizontalAnim, new PropertyPath("RenderTransform.X"));

            slidehorizontalAnim.EasingFunction = getDefaultEasingWithMode(EasingMode.EaseOut);

            slidehorizontalAnim.Completed += (s, e) =>
            {
                if (times >= 0)
                    applyShakeAnimationBoard(obj,times-1,!startingLeft,durationMillis,times <= 0);
            };

            sb.Children.Add(slidehorizontalAnim);
            sb.Begin();
            // Only the first leg belongs to the returned storyboard; later legs run in storyboards
            // made by the Completed handlers.
            return sb;
        }

        /// <summary>
        /// Fades obj between opacity 0 and 1 and starts at once; each fade's Completed handler
        /// starts the opposite fade with times lowered by one, ending after the fade run at times =
        /// -1, so times + 2 fades occur. With fadeIn true and times 2: 0→1, 1→0, 0→1, 1→0, leaving
        /// obj transparent.
        /// </summary>
        public static Storyboard applyFlashAnimation(FrameworkElement obj, bool fadeIn, int times, long flashDuration)
        {


            var sb = new Storyboard();
            var timesFading = PrepareFadeAnimation(obj, fadeIn ? 0 : 1, fadeIn ? 1 : 0, flashDuration, getDefaultEasingWithMode(EasingMode.EaseOut));
            timesFading.Completed += (s, e) =>
            {
                if (times >= 0)
                    applyFlashAnimation(obj, !fadeIn, times -1, flashDuration);
            };

            sb.Children.Add(timesFading);
            sb.Begin();
            return sb;
        }
    }
}
