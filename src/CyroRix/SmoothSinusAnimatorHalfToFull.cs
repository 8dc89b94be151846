/*
 * Animates a value between 0 and 1 along an easing curve. PlayToMax or PlayToMin picks a
 * direction, and each Update moves an angle between 0 and 90 by elapsedTime times PlaybackSpeed,
 * clamping and stopping at either end. LerpValue is the sine of that angle, so it rises quickly
 * near 0 and levels off near 1.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;

namespace CyroRix
{
    public class SmoothSinusAnimatorHalfToFull
    {
        private enum StateId
        {
            WaitingAtMin,
            RunningatMax,
            WaitingAtMax,
            RunningAtMin,
        }
        /// <summary>
        /// Defaults to WaitingAtMin, so Update does nothing until PlayToMax or PlayToMin is called.
        /// </summary>
        private StateId State;

        private float Angle;
        public float LerpValue;
        
        public bool IsTowardsMax
        {
            get
            {
                return State == StateId.RunningatMax || State == StateId.WaitingAtMax;
            }
        }

        private float PlaybackSpeed = 90.0f;
        public SmoothSinusAnimatorHalfToFull(float playbackSpeed)
        {
            PlaybackSpeed = playbackSpeed;
        }

        public void PlayToMax()
        {
            State = StateId.RunningatMax;
        }
        public void PlayToMin()
        {
            State = StateId.RunningAtMin;
        }

        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.RunningAtMin:
                    {
                        Angle -= (elapsedTime ) * PlaybackSpeed;
                        if (Angle <= 0.0f)
                        {
                            Angle = 0.0f;
                            State = StateId.WaitingAtMin;
                        }
                        // This is the sine of Angle read as degrees. An Angle of 30 gives 0.5 and
                        // 90 gives 1, so equal steps of Angle change LerpValue less and less
                        // toward the top.
                        LerpValue = (float)(Math.Sin( Helper.ToRadians(Angle)));
                    }
                    break;
                case StateId.RunningatMax:
                    {
                        Angle += (elapsedTime ) * PlaybackSpeed;
                        if (Angle >= 90)
                        {
                            Angle = 90;
                            State = StateId.WaitingAtMax;
                        }
                        LerpValue = (float)(Math.Sin(Helper.ToRadians(Angle)));
                    }
                    break;
            }

            
        }
    }
}
