namespace DORDANOR.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines the <see cref="IPagedList{T}" />
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public interface IPagedList<T> : IList<T>
    {
        /// <summary>
        /// Gets the PageIndex
        /// </summary>
        int PageIndex { get; }

        /// <summary>
        /// Gets the PageSize
        /// </summary>
        int PageSize { get; }

        /// <summary>
        /// Gets the TotalCount
        /// </summary>
        int TotalCount { get; }

        /// <summary>
        /// Gets the Attributes
        /// </summary>
        IDictionary<string, string> Attributes { get; }
    }
}
