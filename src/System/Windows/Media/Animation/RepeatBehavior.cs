using System.Windows.Controls;

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Plain settable values; HasCount and HasDuration are not derived from Count or Duration.
    /// </summary>
    public struct RepeatBehavior
    {
        //
        // Summary:
        //     Gets or sets the number of times to repeat the timeline.
        //
        // Returns:
        //     The number of times to repeat the timeline. The default value is 0.
        public float Count { get; set; }
        //
        // Summary:
        //     Gets or sets the time amount of time to repeat the timeline.
        //
        // Returns:
        //     The time to repeat the timeline. The default value is 0.
        public TimeSpan Duration { get; set; }
        //
        // Summary:
        //     Gets or sets a RepeatBehavior value that can be used
        //     to repeat the animation forever.
        public static RepeatBehavior Forever { get; set; }
        //
        // Summary:
        //     Gets a value that indicates whether the repetition is specified in terms
        //     of a number of times to repeat or a length of time to repeat.
        //
        // Returns:
        //     true if repetition is specified in terms of a number of times to repeat; false
        //     if repetition is specified in terms of a length of time to repeat.
        public bool HasCount { get; set; }
        //
        // Summary:
        //     Gets a value that indicates whether the repeat behavior specifies a repeating
        //     duration.
        //
        // Returns:
        //     true if the repeat behavior specifies a repeating duration; otherwise, false.
        public bool HasDuration { get; set; }
    }
}
