/*
 * Exposes a settable Int32 count of moves remaining on the implementing object.
 */
using System;

namespace DarkQuestSilverlight
{
    public interface IMovesRemaining
    {
        Int32 MovesRemainingProperty { get; set; }
    }

}
