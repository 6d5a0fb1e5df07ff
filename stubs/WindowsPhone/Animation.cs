// Stand-in for the Windows Phone platform: storyboards, which complete at once (the phone has no frames to animate).
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public interface IEasingFunction
    {
    }

    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public class QuadraticEase : IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public abstract class Timeline : DependencyObject
    {
    }

    public class Storyboard : Timeline
    {
        private readonly TimelineCollection _children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public event EventHandler Completed;

        /// <summary>
        /// The target is dropped in this stub, unlike the platform, which stores it on the timeline
        /// as the element to animate. SetTargetProperty below likewise drops its path.
        /// </summary>
        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            if (timeline == null)
            {
                throw new ArgumentNullException("timeline");
            }
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
        }

        /// <summary>
        /// Completed handlers run synchronously inside Begin, before it returns. The platform
        /// raises Completed later, once the timeline's duration has passed.
        /// </summary>
        public void Begin()
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class TimelineCollection : Collection<Timeline>
    {
    }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection _keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }
    }

    public class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public double Value { get; set; }
    }

    public class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public struct KeyTime
    {
        private readonly TimeSpan _timeSpan;

        private KeyTime(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }
}
