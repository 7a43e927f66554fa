/*
 * Tests the interactive retry policy and ApiBasedProperty's backoff by feeding them operations
 * that fail on purpose and counting the attempts. AttemptsUntilGivenUp counts calls until the
 * policy rethrows. The property test records when the third fetch succeeds, which bounds the wait
 * the two failures caused.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using Xunit;

namespace IxsaZo.Tests.Core
{
    public class RetryTests
    {
        /// <summary>
        /// Every attempt throws the same exception, so the returned count is the first try plus
        /// each retry the policy allowed.
        /// </summary>
        private static async Task<int> AttemptsUntilGivenUp(Exception failure)
        {
            var attempts = 0;
            await Assert.ThrowsAnyAsync<Exception>(() => IxsaZoAPI.InteractiveRetryPolicy.ExecuteAsync(() =>
            {
                attempts++;
                throw failure;
            }));
            return attempts;
        }

        private static Exception StatusFailure(HttpStatusCode status) =>
            new IxsaZoAPI.HttpRequestExceptionWithResponse("failed", new HttpResponseMessage(status));

        [Fact]
        public async Task ServerErrorsAndNetworkFailuresAreRetriedButRefusalsAndCancellationAreNot()
        {
            // Six attempts means one try and five retries, for server errors and for plain network
            // failures alike.
            Assert.Equal(6, await AttemptsUntilGivenUp(StatusFailure(HttpStatusCode.InternalServerError)));
            Assert.Equal(6, await AttemptsUntilGivenUp(new HttpRequestException("no network")));

            // A 404, an ErrorsException and a cancellation each stop after the single first
            // attempt.
            Assert.Equal(1, await AttemptsUntilGivenUp(StatusFailure(HttpStatusCode.NotFound)));
            Assert.Equal(1, await AttemptsUntilGivenUp(new IxsaZoAPI.ErrorsException("invalid", null)));
            Assert.Equal(1, await AttemptsUntilGivenUp(new OperationCanceledException()));
        }

        [Fact]
        public async Task ApiBasedPropertyBacksOffAfterFailuresAndIsReadyOnceAFetchSucceeds()
        {
            var calls = 0;
            var succeeded = new TaskCompletionSource<DateTimeOffset>();
            var started = DateTimeOffset.UtcNow;
            var property = new ApiBasedProperty("test", token =>
            {
                // The first two calls fail; the third succeeds and records its time.
                if (++calls < 3) throw new InvalidOperationException("fails");
                succeeded.TrySetResult(DateTimeOffset.UtcNow);
                return Task.FromResult(TimeSpan.Zero);
            });

            property.StartUpdating();
            // The 30 s timeout keeps a property that never succeeds from hanging the test.
            var successAt = await succeeded.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await property.WaitForStop();

            // Two failures: waits of 1.5 s and then 3 s before the third try.
            Assert.InRange((successAt - started).TotalSeconds, 4.0, 20);
            // The lower bound of 4.0 s sits just under the 4.5 s that the two waits add up to.
            Assert.True(property.Ready);
            Assert.Equal(3, calls);
        }
    }
}
