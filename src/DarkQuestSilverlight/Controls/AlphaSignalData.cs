using System.Windows;
using System.Windows.Controls;
using CyroRix;

namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Per-object state for a pulsing opacity signal. Each instance owns its own animator, so
    /// signals on different objects run independently.
    /// </summary>
    public class AlphaSignalData
    {
        public MapObject MapObject;
        public int Cycle;
        public SmoothSinusAnimator Animator = new SmoothSinusAnimator();
    }

    /// <summary>
    /// Scale starts at 1.0 and grows first. IsScalingUp holds the current direction.
    /// </summary>
    public class ScaleSignalData
    {
        public MapObject MapObject;
        public float Scale = 1.0f;
        public bool IsScalingUp = true;
    }
}
