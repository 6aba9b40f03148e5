using System;

namespace Pribenix.MicroRecorder.Controllers
{
    /// <summary>
    /// Collects samples and, after every NotificationCount of them, reports the lowest and the
    /// highest sample of that window. Each window starts from 0, so for audio in -1..1 the peak
    /// stays in 0..1.
    /// </summary>
    public class SampleAggregator
    {
        private float _minValue;
        private float _maxValue;
        private int _count;

        public int NotificationCount { get; set; }

        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;

        public void Add(float value)
        {
            _maxValue = Math.Max(_maxValue, value);
            _minValue = Math.Min(_minValue, value);
            _count++;
            if (_count < NotificationCount)
            {
                return;
            }
            MaximumCalculated?.Invoke(this, new MaxSampleEventArgs(_minValue, _maxValue));
            _count = 0;
            _maxValue = _minValue = 0;
        }
    }
}
