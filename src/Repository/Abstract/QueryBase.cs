/*
 * A query object supplies a predicate as an expression tree, which is applied as a Where over any
 * IQueryable so it can still be translated to SQL.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace DataAccess.Repository.Abstract
{
    public enum LogicOperator
    {
        And,
        Or
    }

    public abstract class QueryBase<T>
    {
        public abstract Expression<Func<T, bool>> MatchingCriteria { get; }

        /// <summary>
        /// Single throws unless exactly one candidate matches.
        /// </summary>
        public T SatisfyingElementFrom(IQueryable<T> candidates) { return SatisfyingElementsFrom(candidates).Single(); }

        public IQueryable<T> SatisfyingElementsFrom(IQueryable<T> candidates) {
            return candidates.Where(MatchingCriteria);
        }
    }
}
