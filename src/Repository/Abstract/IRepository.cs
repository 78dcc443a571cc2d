using System;
using System.Linq;
using NHibernate;

namespace DataAccess.Repository.Abstract
{
    /// <summary>
    /// Disposing closes the underlying session, after which returned queries can no longer be
    /// enumerated.
    /// </summary>
    public interface IRepository<T,TId>:IDisposable
        where T:class
    {
       /// <summary>
       /// Get all record as IQueryable
       /// </summary>
       /// <returns>Return all record</returns>
        IQueryable<T> GetList();

        /// <summary>
        /// Returns Iqueryable Interface for all the item matching the query
        /// </summary>
        /// <param name="query">Specific query to get items of specific condition</param>
        /// <returns>Return those value having the match of condition</returns>
        IQueryable<T> GetList(QueryBase<T> query);

    }
}
