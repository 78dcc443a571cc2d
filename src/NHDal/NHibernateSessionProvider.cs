/*
 * Lazily builds and caches the single NHibernate session factory that every repository opens its
 * sessions from. The factory is configured for SQL Server 2008, logs generated SQL, takes its
 * connection string from the configuration entry keyed "HomeDB", and loads every fluent map class
 * in the assembly that contains CategoryMap.
 */
using NHibernate;
using NHibernate.Cfg;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using System.Diagnostics;
using DataAccess.NHDal.Maps;

namespace DataAccess.NHDal
{
    public class NHibernateSessionProvider
    {
        private static ISessionFactory sessionFactory;

        /// <summary>The session factory, created on first use.
        /// </summary>
        public static ISessionFactory SessionFactory
        {
            get
            {
                if (sessionFactory == null)
                {
                    Trace.WriteLine("NHibernateSessionProvider create session instance");
                    sessionFactory = createSessionFactory();
                }
                return sessionFactory;
            }
        }
        private static ISessionFactory createSessionFactory()
        {

            // Building the factory compiles the mappings and database settings, so configuration
            // or mapping errors surface here, on the first read of SessionFactory.
            return Fluently.Configure()
              .Database(
                MsSqlConfiguration
                 .MsSql2008
                .ShowSql()
                .ConnectionString(c => c.FromConnectionStringWithKey("HomeDB")))
             .Mappings(m => m.FluentMappings.AddFromAssemblyOf<CategoryMap>()) //maps the database to the object 
               .BuildSessionFactory();
        }
    }
}
