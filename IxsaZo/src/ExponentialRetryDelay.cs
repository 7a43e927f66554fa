using System;

namespace IxsaZo
{
    /// <summary>
    /// The wait before the next try of a failing operation: none until a failure, then
    /// initialDelaySeconds, doubling with each further failure up to maxDelaySeconds.
    /// </summary>
    public class ExponentialRetryDelay
    {
        private readonly double initialDelaySeconds;
        private readonly double maxDelaySeconds;

        public ExponentialRetryDelay(double initialDelaySeconds, double maxDelaySeconds)
        {
            this.initialDelaySeconds = initialDelaySeconds;
            this.maxDelaySeconds = maxDelaySeconds;
        }

        public int Retries { get; private set; }

        public TimeSpan Delay => Retries == 0
            ? TimeSpan.Zero
            : TimeSpan.FromSeconds(Math.Min(initialDelaySeconds * Math.Pow(2, Retries - 1), maxDelaySeconds));

        public bool DelayAtMaximum => Delay.TotalSeconds >= maxDelaySeconds;

        public void Retry()
        {
            Retries++;
        }

        public void Reset()
        {
            Retries = 0;
        }
    }
}
