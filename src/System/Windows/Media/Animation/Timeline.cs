using System.Windows.Controls;

namespace System.Windows.Media.Animation
{
    
    /// <summary>
    /// Property holder only; Completed is declared here but never raised.
    /// </summary>
    public abstract class Timeline
    {

        public event EventHandler Completed;

        public bool AutoReverse { get; set; }

        public Nullable<TimeSpan> BeginTime { get; set; }
        //
        // Summary:
        //     Gets or sets the length of time for which the timeline plays, which does not
        //     include repetitions.
        public Duration Duration { get; set; }
        //
        // Summary:
        //     Gets or sets a value that describes how a timeline manages its current animation
        //     after the Timeline has completed.
        public FillBehavior FillBehavior { get; set; }
        //
        // Summary:
        //     Gets or sets the repeating behavior of this timeline.
        //
        // Returns:
        //     The repeating behavior.
        public RepeatBehavior RepeatBehavior { get; set; }
        //
        // Summary:
        //     Gets or sets the rate, relative to its parent, at which time progresses for
        //     this timeline.
        public float SpeedRatio { get; set; }
    }

    /// <summary>
    /// Stub whose playback methods do nothing, so Completed handlers never fire.
    /// </summary>
    public sealed class Storyboard : Timeline
    {
        public void Begin()
        {

        }

        //
        // Summary:
        //     Gets a value that represents the current progress of the Storyboard.
        public TimeSpan GetCurrentTime()
        {
            // Always returns zero because no playback is tracked.
            return new TimeSpan();
        }

        public static string GetTargetName(Timeline element)
        {
            // Always returns an empty name.
            return "";
        }

        //
        // Summary:
        //     Pauses a Storyboard.
        public void Pause() { }
        //
        // Summary:
        //     Resumes a Storyboard that has been paused using
        //     the Pause method.
        public void Resume() { }
        //
        // Summary:
        //     Seeks to an offset from the beginning of the Storyboard
        //     and pauses it.
        //
        // Parameters:
        //   offset:
        //     The amount of time from the beginning of the Storyboard
        //     to seek to.
        public void Seek(TimeSpan offset) { }
        //
        // Summary:
        //     Skips the current Storyboard to the fill period,
        //     if it is filling, and stops it.
        public void SkipToFill() { }
        //
        // Summary:
        //     Stops a Storyboard.
        public void Stop() { }
    }
}
