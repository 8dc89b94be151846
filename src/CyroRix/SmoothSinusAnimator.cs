/*
 * Turns elapsed time into LerpValue, the sine of an angle that rises linearly from 0 to 90·Cycles
 * degrees over TimeLength. Begin arms a run and resets LerpValue. The next Update records the
 * start time from elapsedTimeStart. Later Updates compute progress and go Idle at the end. Resume
 * changes the length and cycle count mid-run without restarting, so progress is recomputed against
 * the new length.
 */
using System;


namespace CyroRix
{
    /// <summary>
    /// Animates a sinus over navigations between 0 and 90 degrees.
    /// </summary>
    public class SmoothSinusAnimator
    {
        private float TimeStarted;
        private float TimeLength;

        /// <summary>
        /// Defaults to Idle, the first enum member, so Update does nothing until Begin is called.
        /// </summary>
        private StateId State;

        public void Begin(float timeLength, int cycles)
        {
            State = StateId.WaitingToRun;
            LerpValue = 0;
            TimeLength = timeLength;
            Cycles = cycles;
        }

        /// <summary>
        /// Leaves State and TimeStarted untouched, so a running animation may jump forward or back
        /// on its next Update.
        /// </summary>
        public void Resume(float timeLength, int cycles)
        {
            TimeLength = timeLength;
            Cycles = cycles;
        }

        int Cycles;

        public float LerpValue;

        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.WaitingToRun:
                    // This call only captures the start time; LerpValue keeps its value until the
                    // following Update.
                    TimeStarted = elapsedTimeStart;
                    State = StateId.Running;
                    break;
                case StateId.Running:
                    // Reduces to TimeLength, apart from float rounding.
                    float elapsedTimeDiff = (TimeStarted + TimeLength) - TimeStarted;
                    float percent = (elapsedTimeStart - TimeStarted) / elapsedTimeDiff;
                    Helper.Clamp(ref percent, 0, 1);

                    // Example: Cycles 1 at percent 0.5 gives 45 degrees, so LerpValue ≈ 0.707;
                    // Cycles 2 at percent 1 gives 180 degrees, so LerpValue = 0.
                    float togo =  Helper.Lerp(0, 90 * Cycles, percent);

                    LerpValue = (float)Math.Sin(Helper.ToRadians(togo));
                    // Stops once the full time length has elapsed, so every cycle is
                    // animated before going idle.
                    if (percent >= 1)
                    {
                        State = StateId.Idle;
                    }
                    break;

            }
        }


        enum StateId
        {
            Idle,
            WaitingToRun,
            Running
        }
    }
}
