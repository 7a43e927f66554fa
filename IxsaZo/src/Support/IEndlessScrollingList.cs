/*
 * Paged list with nullable previous and next page numbers, plus Reset.
 */
namespace IxsaZo.Support
{
    public interface IEndlessScrollingList
    {
        int? PreviousPage { get; }
        int? NextPage { get; }
        int ItemCount { get; }

        void Reset();
    }
}
