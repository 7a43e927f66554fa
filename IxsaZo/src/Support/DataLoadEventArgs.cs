using System;

namespace IxsaZo.Support
{
    /// <summary>
    /// Payload of IDataLoader's loading events: whether the page goes before the loaded ones, and
    /// once loaded, how many items it brought and which page it was.
    /// </summary>
    public class DataLoadEventArgs : EventArgs
    {
        public DataLoadEventArgs(bool isPrepend)
        {
            IsPrepend = isPrepend;
        }

        public DataLoadEventArgs(bool isPrepend, int itemCount, int page) : this(isPrepend)
        {
            ItemCount = itemCount;
            Page = page;
        }

        public bool IsPrepend { get; }
        public int ItemCount { get; }
        public int Page { get; }
    }
}
