/*
 * Carries the lowest and highest sample of one block; AudioRecorder stores MaxSample as a byte and
 * forwards it to OnUpdateBar.
 */
using System;
using System.Diagnostics;

namespace Pribenix.MicroRecorder.Controllers
{
    public class MaxSampleEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments come in the order minimum first, then maximum.
        /// </summary>
        [DebuggerStepThrough]
        public MaxSampleEventArgs(float minValue, float maxValue)
        {
            MaxSample = maxValue;
            MinSample = minValue;
        }
        public float MaxSample { get; private set; }

        public float MinSample { get; private set; }
    }
}
