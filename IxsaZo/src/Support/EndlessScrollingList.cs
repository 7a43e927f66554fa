/*
 * Keeps one list of items built from API pages loaded in either direction and remembers the
 * earliest and furthest page held. PrependPage and AppendPage add a page's data and refresh the
 * page count and page size from the response. PreviousPage and NextPage then report which page to
 * fetch next, or null at either end.
 */
using System.Collections.Generic;
using System.Linq;
using IxsaZo.Api;

namespace IxsaZo.Support
{
    public interface IEndlessScrollingList
    {
        int ItemCount { get; }

        int? PreviousPage { get; }
        int? NextPage { get; }

        bool HasAnotherPage(bool previous);
    }

    public class EndlessScrollingList<T> : IEndlessScrollingList, System.IDisposable
        where T : new()
    {
        public List<T> Data { get; private set; } = new List<T>();
        public int ItemCount => Data.Count;

        public int? PreviousPage
        {
            get
            {
                // Before any page arrives maxPages is -1, and both properties return the start
                // page itself so it can be loaded first; for example, startPage 3 gives 3 for
                // both.
                if( maxPages == -1 )
                    return earliestPage;
                
                if (earliestPage > 1)
                    return earliestPage - 1;
                
                return null;
            }
        }

        public int? NextPage
        {
            get
            {
                if( maxPages == -1 )
                    return furthestPage;

                // After a response with TotalPages 5, a furthestPage of 3 gives 4, and a
                // furthestPage of 5 gives null.
                if( furthestPage < maxPages )
                    return furthestPage+1;
                
                return null;
            }
        }

        private int earliestPage;
        private int furthestPage;

        private int maxPages = -1;
        private int itemsPerPage = 0;

        public EndlessScrollingList(int startPage)
        {
            earliestPage = furthestPage = startPage;
        }

        public void PrependPage( IxsaZoAPI.PaginatedResponse<T> pageResponse )
        {
            maxPages = pageResponse.TotalPages;
            itemsPerPage = pageResponse.RecordsPerPage;
        
            earliestPage = System.Math.Min(earliestPage, pageResponse.CurrentPage);
            Data.InsertRange(0, pageResponse.Data);
        }

        public void AppendPage( IxsaZoAPI.PaginatedResponse<T> pageResponse )
        {
            maxPages = pageResponse.TotalPages;
            itemsPerPage = pageResponse.RecordsPerPage;
            
            furthestPage = System.Math.Max(furthestPage, pageResponse.CurrentPage);
            Data.AddRange(pageResponse.Data);
        }

        public void Reset()
        {
            Data?.Clear();
            // Reset returns to page 1, not to the constructor's start page.
            earliestPage = furthestPage = 1;
            maxPages = -1;
        }

        public int GetPageOf(T item)
        {
            var row = Data.IndexOf(item);
            // With 20 items per page and earliestPage 2, the item at row 45 is on page floor(45 /
            // 20) + 2 = 4.
            return (int)System.Math.Floor( (double)row / itemsPerPage ) + earliestPage;
        }

        public int GetIndexOnPageOf(T item)
        {
            // In the same example, row 45 gives index 5 on its page.
            return Data.IndexOf(item) % itemsPerPage;
        }

        public bool HasAnotherPage(bool previous)
        {
            var anotherPage = previous ? PreviousPage : NextPage;
            return anotherPage != null;
        }

        public void Dispose()
        {
            Reset();
            Data = null;
        }
    }
}
