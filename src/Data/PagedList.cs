namespace DORDANOR.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the <see cref="PagedList{T}" />
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    [Serializable]
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PagedList{T}"/> class.
        /// </summary>
        /// <param name="items">The items<see cref="IEnumerable{T}"/></param>
        /// <param name="pageIndex">The pageIndex<see cref="int"/></param>
        /// <param name="pageSize">The pageSize<see cref="int"/></param>
        /// <param name="totalCount">The totalCount<see cref="int"/></param>
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount) : base(items)
        {
            // TotalCount is stored as given and is not checked against the number of items.
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
            this.TotalCount = totalCount;
            // Attributes starts empty; GetPaged callers read keys such as "NextPageToken" from it,
            // and a missing page gives null there.
            this.Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the PageIndex
        /// </summary>
        public int PageIndex { get; }

        /// <summary>
        /// Gets the PageSize
        /// </summary>
        public int PageSize { get; }

        /// <summary>
        /// Gets the TotalCount
        /// </summary>
        public int TotalCount { get; }

        /// <summary>
        /// Gets the Attributes
        /// </summary>
        public IDictionary<string, string> Attributes { get; }
    }
}
