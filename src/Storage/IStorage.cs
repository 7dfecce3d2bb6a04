namespace DORDANOR.Storage
{
    using System.IO;

    using DORDANOR.Data;

    /// <summary>
    /// Defines the <see cref="IStorage{T}" />
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public interface IStorage<T> where T : StorageItem
    {
        /// <summary>
        /// The Create
        /// </summary>
        /// <param name="item">The item<see cref="T"/></param>
        /// <returns>The <see cref="T"/></returns>
        T Create(T item);

        /// <summary>
        /// The Create
        /// </summary>
        /// <param name="item">The item<see cref="T"/></param>
        /// <param name="stream">The stream<see cref="Stream"/></param>
        /// <returns>The <see cref="T"/></returns>
        T Create(T item, Stream stream);

        /// <summary>
        /// The Delete
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        void Delete(string uniqueItem);

        /// <summary>
        /// The Download
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="Stream"/></returns>
        Stream Download(string uniqueItem);

        /// <summary>
        /// The Exists
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        bool Exists(string uniqueItem);

        /// <summary>
        /// The Get
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="T"/></returns>
        T Get(string uniqueItem);

        /// <summary>
        /// The GetPaged
        /// </summary>
        /// <param name="filter">The filter<see cref="string"/></param>
        /// <param name="page">The page<see cref="string"/></param>
        /// <param name="pageSize">The pageSize<see cref="int"/></param>
        /// <returns>The <see cref="IPagedList{T}"/></returns>
        IPagedList<T> GetPaged(string filter, string page = "0", int pageSize = 100);

        /// <summary>
        /// The Info
        /// </summary>
        /// <returns>The <see cref="StorageInfo"/></returns>
        StorageInfo Info();

        /// <summary>
        /// The Move
        /// </summary>
        /// <param name="item">The item<see cref="T"/></param>
        /// <param name="destination">The destination<see cref="T"/></param>
        void Move(T item, T destination);

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="item">The item<see cref="T"/></param>
        /// <returns>The <see cref="T"/></returns>
        T Update(T item);

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="item">The item<see cref="T"/></param>
        /// <param name="stream">The stream<see cref="Stream"/></param>
        /// <returns>The <see cref="T"/></returns>
        T Update(T item, Stream stream);
    }
}
