/*
 * Moves an angle between 0 and 90 degrees at PlaybackSpeed degrees per unit of elapsedTime and
 * exposes its sine as LerpValue, which eases between 0 and 1. PlayToMax and PlayToMin start a run
 * and reset the loop count. Update advances the angle and, on reaching an end, either waits there
 * or reverses when looping. A nonzero MaxLoopTimes caps the number of end arrivals. Angle persists
 * between runs, so a new run starts from wherever the last one stopped.
 */
using System;


namespace CyroRix
{
    /// <summary>
    /// Animates a sinus over navigations between 0 and 90 degrees, back and forth.
    /// </summary>
    public class SmoothSinusAnimatorMinusToPlus
    {
        /// <summary>
        /// Defaults to WaitingAtMin, the first member, so Update changes nothing until a Play
        /// method is called.
        /// </summary>
        private StateId State;

        public float LerpValue;

        private float Angle;

        /// <summary>
        /// True both while heading to 90 degrees and while resting there.
        /// </summary>
        public bool IsTowardsMax
        {
            get { return State == StateId.RunningatMax || State == StateId.WaitingAtMax; }

        }

        /// <summary>
        /// At 90, a full 0-to-90 sweep takes one unit of elapsedTime.
        /// </summary>
        float PlaybackSpeed = 90;

        /// <summary>
        /// Constructs a new animator with the property specified playback speed
        /// </summary>
        /// <param name="playbackSpeed">Recommended is 90</param>
        public SmoothSinusAnimatorMinusToPlus(float playbackSpeed)
        {
            PlaybackSpeed = playbackSpeed;
        }

        bool Loop;
        /// <summary>
        /// Zero means no limit. Example: loop true, loopTimes 3, PlayToMax from 0 gives arrivals at
        /// 90 (1), 0 (2) and 90 (3), then WaitingAtMax.
        /// </summary>
        int MaxLoopTimes;
        int LoopCounter;

        public SmoothSinusAnimatorMinusToPlus(float playbackSpeed, bool loop, int loopTimes)
        {
            PlaybackSpeed = playbackSpeed;
            Loop = loop;
            MaxLoopTimes = loopTimes;
        }

        enum StateId
        {
            WaitingAtMin,
            RunningatMax,
            WaitingAtMax,
            RunningAtMin,
        }

        public void PlayToMax()
        {
            State = StateId.RunningatMax;
            LoopCounter = 0;

        }

        public void PlayToMin()
        {
            State = StateId.RunningAtMin;
            LoopCounter = 0;

        }

        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.RunningAtMin:
                    // Example: elapsedTime 0.5 at speed 90 moves 45 degrees in one call.
                    Angle -= elapsedTime * PlaybackSpeed;
                    if (Angle <= 0)
                    {
                        // Clamping drops any overshoot, so each leg starts exactly at an end and
                        // LerpValue lands on sin(0) = 0.
                        Angle = 0;
                        if (Loop) State = StateId.RunningatMax;
                        else State = StateId.WaitingAtMin;
                        LoopCounter++;
                        // Overrides the looping choice once the count is met; LoopCounter is reset
                        // by PlayToMax and PlayToMin, so each run counts from zero.
                        if (MaxLoopTimes != 0 && MaxLoopTimes == LoopCounter) State = StateId.WaitingAtMin;

                    }
                    LerpValue = (float)Math.Sin(Helper.ToRadians(Angle));

                    break;
                case StateId.RunningatMax:
                    Angle += elapsedTime * PlaybackSpeed;
                    if (Angle >= 90)
                    {
                        // Clamped to 90 so LerpValue reaches exactly 1 on the arrival frame.
                        Angle = 90;
                        if (Loop) State = StateId.RunningAtMin;
                        else State = StateId.WaitingAtMax;
                        LoopCounter++;
                        if (MaxLoopTimes != 0 && MaxLoopTimes == LoopCounter) State = StateId.WaitingAtMax;
                    }
                    LerpValue = (float)Math.Sin(Helper.ToRadians(Angle));

                    break;
            }
        }

    }
}
