/*
 * Awaits the given action with the caller's token and returns its result, adding no other
 * behaviour.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxsaZo.Support
{
    public static class BackgroundableOperation
	{
		public static async Task<T> Perform<T>( Func<CancellationToken, Task<T>> backgroundAction, CancellationToken cancellationToken )
		{
			return await backgroundAction(cancellationToken);
		}
	}
}
