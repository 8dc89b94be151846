/*
 * Animates a value between 0 and 1 at a steady rate. PlayToMax or PlayToMin picks a direction, and
 * each Update call moves an angle between 0 and 90 by elapsedTime times PlaybackSpeed, clamping
 * and stopping at either end. LerpValue is that angle divided by 90, so it changes linearly, and
 * it is refreshed only while running.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;

namespace CyroRix
{
    public class SmoothLerpAnimatorMinusToPlus
    {
        private enum StateId
        {
            WaitingAtMin,
            RunningatMax,
            WaitingAtMax,
            RunningAtMin,
        }
        /// <summary>
        /// Starts at WaitingAtMin, the enum's zero value, so a new animator rests at 0 until
        /// PlayToMax is called.
        /// </summary>
        private StateId State;

        private float Angle;
        public float LerpValue;
        
        public bool IsTowardsMax
        {
            get
            {
                // Stays true after the run has stopped at 90, until PlayToMin is called.
                return State == StateId.RunningatMax || State == StateId.WaitingAtMax;
            }
        }

        private float PlaybackSpeed = 90.0f;
        public SmoothLerpAnimatorMinusToPlus(float playbackSpeed)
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
                        LerpValue = Angle / 90.0f;
                    }
                    break;
                case StateId.RunningatMax:
                    {
                        Angle += (elapsedTime ) * PlaybackSpeed;
                        // Example: speed 90 and elapsedTime 0.5 move Angle by 45, which gives a
                        // LerpValue of 0.5.
                        if (Angle >= 90)
                        {
                            Angle = 90;
                            State = StateId.WaitingAtMax;
                        }
                        LerpValue = Angle / 90.0f;
                    }
                    break;
            }

            
        }
    }
}
