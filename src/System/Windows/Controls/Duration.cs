namespace System.Windows.Controls
{
    public struct Duration
    {
        //
        // Summary:
        //     Gets or sets a Duration that specifies automatic duration.
        public static Duration Automatic { get; set; }

        //
        // Summary:
        //     Gets or sets a Duration that specifies an infinite duration.
        public static Duration Forever { get; set; }

        //
        // Summary:
        //     Gets a value indicating whether this Duration has timespan value.
        //
        // Returns:
        //     true if the duration is a timespan; otherwise, false.
        public bool HasTimeSpan { get; set; }
        //
        // Summary:
        //     Gets the duration as a System.TimeSpan.
        public TimeSpan TimeSpan { get; set; }
    }

    
}
