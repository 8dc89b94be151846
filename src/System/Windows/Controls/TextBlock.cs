/*
 * Wraps a text block's content word by word into a StringBuilder, measuring with
 * Application.Current.GetTextSize after each word. A word that overflows the width moves to a new
 * "\r\n" line, and text that overflows the height is cut off. MeasureSize wraps into a scratch
 * builder within caller limits and returns the size. BuildFormatedText wraps into the public
 * StringBuilder against the screen size and records the formatted scale, width and height. Both
 * return early when the screen size matches the last build and RequiresRebuild is false. Only
 * BuildFormatedText clears that flag and records the screen size, so MeasureSize keeps recomputing
 * until a build happens.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;
using DarkQuestSilverlight;

namespace System.Windows.Controls
{
    public class TextBlock : FrameworkElement
    {
        public float FontSize { get; set; }
        public EngineFontType FontType;
		
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public string Text { get; set; }
        public Thickness Padding { get; set; }
        public float LineHeight { get; set; }
        public Brush Foreground { get; set; }
        public FontWeight FontWeight { get; set; }
        public string FontStyle { get; set; }
        public string FontFamily { get; set; }

        public float FormatedScale;
        public float FormatedWidth;
        public float FormatedHeight;

        public List<Inline> Inlines = new List<Inline>();
        public StringBuilder StringBuilder = new StringBuilder();

        public bool IsItalic
        {
            // Case-sensitive match on the exact string "Italic".
            get { return FontStyle == "Italic"; }
        }

        public bool IsShadow
        {
            // Any non-null Effect counts, and it is passed to measurement as needing extra space.
            get { return Effect != null; }
        }


        public List<object> TextDecorations;


        public bool IsUnderline
        {
            // Any non-null list counts, even an empty one.
            get { return TextDecorations != null; }
        }

        /// <summary>
        /// Reset only by MeasureSize; wraps made during BuildFormatedText also add to it.
        /// </summary>
        public int LineBreakCount;

        /// <summary>
        /// Defaults to an opaque black foreground and font size 11.
        /// </summary>
        public TextBlock()
        {
            Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            FontSize = 11;
        }

        /// <summary>
        /// Size returned by MeasureSize when it skips rebuilding.
        /// </summary>
        float optMeasureMaxWidth;
        float optMeasureMaxHeight;

        /// <summary>
        /// Screen size at the last BuildFormatedText; both methods use it as their cache key.
        /// </summary>
        float optBuildMaxWidth;
        float optBuildMaxHeight;


        /// <summary>
        /// Finds the first space or '\n' at or after start. Example: "ab cd" from 0 sets endIndex
        /// to 2. Returns false and leaves endIndex unchanged when none remains.
        /// </summary>
        bool GetNextWord(string text, int start, ref int endIndex)
        {
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == ' '|| text[i] == '\n')
                {
                    endIndex = i;
                    return true;
                }
            }
            return false;
        }

        public bool RequiresRebuild = true;

        /// <summary>
        /// Holds the current word and is cleared and reused for each word.
        /// </summary>
        StringBuilder TempBuilder = new StringBuilder(10000);

        void BuildText(string text, StringBuilder builder, float maxWidth, float maxHeight, float parentScale)
        {

            // Turns the two-character sequence backslash-n into a real newline.
            text = text.Replace("\\n", "\n");

            bool requiresExtraSpace = false;
            if(Effect != null) requiresExtraSpace = true;
            for (int i = 0; i < text.Length; i++)
            {
                int PreviousBuilderLength;
                int SpaceIndex;

                PreviousBuilderLength = builder.Length;
                SpaceIndex = 0;
                TempBuilder.Remove(0, TempBuilder.Length);
                if (GetNextWord(text, i, ref SpaceIndex))
                {
                    // The word keeps its trailing delimiter. For "ab cd", the first pass appends
                    // "ab " and leaves i at 2, so the loop's i++ resumes at 3.
                    TempBuilder.Append(text, i, SpaceIndex - i);
                    i = i + (SpaceIndex - i ) ;
                    if(i < text.Length)TempBuilder.Append(text[SpaceIndex]);
                }
                else
                {
                    TempBuilder.Append(text, i, text.Length - i);
                    i = i + (text.Length - i) ;
                    
                }
                builder.Append(TempBuilder);
                // Measures the whole accumulated builder, not just the new word, and overwrites
                // FormatedScale as a side effect.
                Vector2 builderSize = Application.Current.GetTextSize(builder, FontType, requiresExtraSpace, IsItalic, IsUnderline, FontSize, parentScale, out FormatedScale);


                if (builderSize.X > maxWidth)
                {
                    // Takes the word back out and re-adds it after a line break. A word wider than
                    // maxWidth on its own still stays on that line without being split.
                    builder.Remove(PreviousBuilderLength, builder.Length - PreviousBuilderLength);
                    builder.Append('\r');
                    builder.Append('\n');
                    builder.Append(TempBuilder);
                    LineBreakCount++;
                    builderSize = Application.Current.GetTextSize(builder, FontType, requiresExtraSpace, IsItalic, IsUnderline, FontSize, parentScale, out FormatedScale);
                }

                if (builderSize.Y > maxHeight)
                {
                    // Drops the word that overflowed, together with any break inserted for it, and
                    // abandons this text; later inlines in the caller's loop are still processed.
                    builder.Remove(PreviousBuilderLength, builder.Length - PreviousBuilderLength);
                    break;
                }
            }
        }

        /// <summary>
        /// Scratch buffer kept separate from the public StringBuilder, so measuring does not
        /// overwrite built text.
        /// </summary>
        StringBuilder sizeBuilder = new StringBuilder(3000);
        public void MeasureSize(float restrictedWidth, float restrictedHeight, out float newWidth, out float newHeight, float parentScale)
        {
            
            bool requiresExtraSpace = false;
            if (Effect != null) requiresExtraSpace = true;
                // Preloads the cached size so the early return below reports the last measurement.
                newWidth = optMeasureMaxWidth;
                newHeight = optMeasureMaxHeight;

            bool rebuild = false;
            // The cache key is only the screen size and RequiresRebuild; a change in
            // restrictedWidth or restrictedHeight alone does not trigger a rebuild.
            if (optBuildMaxWidth == ScreenCoordinates.Width && optBuildMaxHeight ==ScreenCoordinates.Height)
            {
                if (RequiresRebuild)
                {
                    rebuild = true;
                }
            }
            else
            {
                rebuild = true;
            }

            if (!rebuild) return;

            LineBreakCount = 0;

            if (sizeBuilder.Length > 0) sizeBuilder.Remove(0, sizeBuilder.Length);

            if (Inlines.Count > 0)
            {
                for (int i = 0; i < Inlines.Count; i++)
                {
                    // Only non-empty Runs are laid out; inline types other than Run and LineBreak
                    // are ignored.
                    if (Inlines[i] is Run && ((Run)Inlines[i]).Text != null && ((Run)Inlines[i]).Text != string.Empty) BuildText(((Run)Inlines[i]).Text, sizeBuilder, restrictedWidth, restrictedHeight, parentScale);
                    if (Inlines[i] is LineBreak)
                    {
                        // An explicit break is appended directly and is not measured here.
                        sizeBuilder.Append('\r');
                        sizeBuilder.Append('\n');
                        LineBreakCount++;
                    }
                }
            }
            else if (Text != null)
            {
                BuildText(Text, sizeBuilder, restrictedWidth, restrictedHeight, parentScale);
            }
            float scale;
            // The final size comes from measuring the complete text; the scale output is
            // discarded.
            Vector2 TempRenderStringBuilderSize = Application.Current.GetTextSize(sizeBuilder, FontType, requiresExtraSpace,IsItalic,IsUnderline, FontSize, parentScale, out scale);
            newWidth = TempRenderStringBuilderSize.X;
            newHeight = TempRenderStringBuilderSize.Y;

            optMeasureMaxWidth = newWidth;
            optMeasureMaxHeight = newHeight;
        }

        /// <summary>
        /// Uses the screen width and height as wrap limits instead of caller limits.
        /// </summary>
        public void BuildFormatedText(float parentScale)
        {

            bool requiresExtraSpace = false;
            if (Effect != null) requiresExtraSpace = true;

            bool rebuild = false;
            
            if (optBuildMaxWidth == ScreenCoordinates.Width && optBuildMaxHeight == ScreenCoordinates.Height)
            {
                if (RequiresRebuild)
                {
                    rebuild =  true;
                    // Cleared as soon as a rebuild is decided, so later calls skip it until the
                    // flag or the screen size changes.
                    RequiresRebuild = false;
                }
            }
            else
            {
                rebuild = true;
                RequiresRebuild = false;
            }

            if (!rebuild) return;

            // Readers of StringBuilder therefore see only the latest build.
            StringBuilder.Remove(0,StringBuilder.Length);

            if (Inlines.Count > 0)
            {
                for (int i = 0; i < Inlines.Count; i++)
                {
                    if (Inlines[i] is Run && ((Run)Inlines[i]).Text != null && ((Run)Inlines[i]).Text != string.Empty) BuildText(((Run)Inlines[i]).Text, StringBuilder, ScreenCoordinates.Width, ScreenCoordinates.Height, parentScale);
                    if (Inlines[i] is LineBreak)
                    {
                        // Unlike MeasureSize, this path does not count the break in
                        // LineBreakCount.
                        StringBuilder.Append('\r');
                        StringBuilder.Append('\n');
                    }
                }
            }
            else if (Text != null)
            {
                BuildText(Text, StringBuilder, ScreenCoordinates.Width, ScreenCoordinates.Height, parentScale);
            }
            float canvasScale;
            Vector2 TempRenderStringBuilderSize = Application.Current.GetTextSize(StringBuilder, FontType, requiresExtraSpace, IsItalic, IsUnderline, FontSize, parentScale, out canvasScale);
            FormatedScale = canvasScale;
            FormatedWidth = TempRenderStringBuilderSize.X;
            FormatedHeight = TempRenderStringBuilderSize.Y;

            RequiresRebuild = false;
            // Records the screen size that both methods compare against on their next call.
            optBuildMaxWidth = ScreenCoordinates.Width;
            optBuildMaxHeight = ScreenCoordinates.Height;
        }
    }
}
