/*
 * Each repository instance owns one NHibernate session, opened in the constructor from the shared
 * factory in NHibernateSessionProvider. GetList builds LINQ queries over that session, either
 * unfiltered or narrowed by a QueryBase predicate, and Dispose flushes pending changes and closes
 * the session. The returned queries are deferred, so they must be enumerated before Dispose runs.
 */
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Cfg;
using NHibernate.Cfg.MappingSchema;
using System.Diagnostics;
using DataAccess.Repository.Abstract;
using System.Linq.Expressions;

namespace DataAccess.NHDal
{
    public class NHibernateRepository<T,TId> : IRepository<T,TId> where T:class
    {
        protected ISession session = null;
        protected ITransaction transaction = null;
        
        public NHibernateRepository()
		{
			session = NHibernateSessionProvider
				.SessionFactory.OpenSession();
            Trace.WriteLine("NHibernateRepository Itor");
		}
	    public ISession NHibernateSession{
            get{
                return session;
            }
        }
        public IQueryable<T> GetList()
        {
            return from entity in session.Query<T>() select entity;
        }
        public IQueryable<T> GetList(QueryBase<T> query)
        {
            // The query's Where expression is translated to SQL by NHibernate when the result is
            // enumerated, so the session must still be open at that point.
            return query.SatisfyingElementsFrom(session.Query<T>());
        }

        private void closeTransaction()
        {
            transaction.Dispose();
            transaction = null;
        }



        private void closeSession()
        {
            session.Close();
            session.Dispose();
            // Setting the field to null makes a second Dispose call skip the flush and close
            // instead of touching a closed session.
            session = null;

        }
        public void Dispose()
        {
            Trace.WriteLine("NHibernateRepository Dispose");
            if (session != null)
            {
                // Flush before closing so pending changes reach the database; close even if it fails.
                try
                {
                    session.Flush();
                }
                finally
                {
                    closeSession();
                }
            }
        }
    }
}
