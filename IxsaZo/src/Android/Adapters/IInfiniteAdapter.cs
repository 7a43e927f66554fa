/*
 * Write-only flags an adapter receives while loading at either end.
 */
namespace IxsaZo.Android.Adapters
{
    public interface IInfiniteAdapter
    {
        bool LoadingPrepend { set; }
        bool LoadingAppend { set; }
    }
}
