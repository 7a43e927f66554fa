using System;
using Xunit;

namespace IxsaZo.Tests
{
    public class RetryDelayTests
    {
        [Fact]
        public void DelayDoublesFromTheFirstFailureUpToTheMaximumAndResetsAfterASuccess()
        {
            var delay = new ExponentialRetryDelay(initialDelaySeconds: 1.5, maxDelaySeconds: 12);
            Assert.Equal(TimeSpan.Zero, delay.Delay);

            var seen = new double[5];
            for (var i = 0; i < seen.Length; i++)
            {
                delay.Retry();
                seen[i] = delay.Delay.TotalSeconds;
            }

            Assert.Equal(new[] { 1.5, 3, 6, 12, 12 }, seen);
            Assert.True(delay.DelayAtMaximum);
            Assert.Equal(5, delay.Retries);

            delay.Reset();
            Assert.Equal(TimeSpan.Zero, delay.Delay);
            Assert.False(delay.DelayAtMaximum);
        }
    }
}
