/*
 * Carries an async operation's outcome as a mutable value type: a status, a value of type T, and
 * an optional exception that defaults to null.
 */
using System;
using System.Runtime.CompilerServices;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static System.Math;

namespace IxsaZo
{
    public struct AsyncOperationResult<T>
    {
        public AsyncOperationStatus Status;
        public T Value;
        public Exception Exception;

        public AsyncOperationResult(AsyncOperationStatus status, T item, Exception e = null)
        {
            Status = status;
            Value = item;
            Exception = e;
        }
    }
}
