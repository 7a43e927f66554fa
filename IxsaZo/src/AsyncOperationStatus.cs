/*
 * Outcome of an async operation; Unknown is first and so is the default value.
 */
namespace IxsaZo
{
    public enum AsyncOperationStatus
    {
        Unknown,
        Cancelled,
        Failure,
        Success
    }
}
