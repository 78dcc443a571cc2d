/*
 * Tests the Category repository against a live database that the class fixture starts and stops.
 * Each test creates its own tree with a unique root name through SaveTree, then queries it in a
 * fresh repository. The tests cover session-factory caching, whole-list and by-parent queries,
 * SatisfyingElementFrom, flush-on-Dispose, lazy loading and entity equality.
 */
using System;
using System.Linq;
using DataAccess.Domain.Entities;
using DataAccess.NHDal;
using DataAccess.Repository.Query;
using NHibernate;
using NHibernate.Engine;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// All tests share one database, so a result can include rows saved by other tests.
    /// </summary>
    public class RepositoryTests : IClassFixture<StandIn>
    {
        /// <summary>Saves a new top-level category and its children; returns the top-level one.</summary>
        private static Category SaveTree(params string[] children)
        {
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                // A GUID name keeps this root apart from the roots that other tests create in the
                // shared database.
                var root = new Category { Name = Guid.NewGuid().ToString() };
                repository.NHibernateSession.Save(root);
                foreach (var name in children)
                    repository.NHibernateSession.Save(new Category { Name = name, ParentCategory = root });
                // The returned root has its id set and is used after its session has closed.
                return root;
            }
        }

        [Fact]
        public void SessionFactoryIsBuiltOnceWithTheMapping()
        {
            var factory = NHibernateSessionProvider.SessionFactory;
            Assert.Same(factory, NHibernateSessionProvider.SessionFactory);
            Assert.NotNull(factory.GetClassMetadata(typeof(Category)));
            // Shows that SQL statement logging to standard output is on in the built
            // configuration.
            Assert.True(((ISessionFactoryImplementor)factory).Settings.SqlStatementLogger.LogToStdout);
        }

        [Fact]
        public void GetListReturnsEveryCategory()
        {
            var root = SaveTree("a", "b");
            // Asserts a subset rather than equality, because other tests' rows may also be
            // present.
            using (var repository = new NHibernateRepository<Category, int?>())
                Assert.Subset(repository.GetList().Select(c => c.Name).ToList().ToHashSet(), new[] { root.Name, "a", "b" }.ToHashSet());
        }

        [Fact]
        public void GetListByParentIdReturnsChildrenOrTopLevel()
        {
            var root = SaveTree("c", "d");
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                // Sorted because the query gives no order.
                Assert.Equal(new[] { "c", "d" }, repository.GetList(new CategoryByParentIdQuery(root.Id)).Select(c => c.Name).OrderBy(n => n));
                var topLevel = repository.GetList(new CategoryByParentIdQuery(null)).Select(c => c.Name).ToList();
                Assert.Contains(root.Name, topLevel);
                // Children of a root must not appear among the top-level categories.
                Assert.DoesNotContain("c", topLevel);
            }
        }

        [Fact]
        public void SatisfyingElementFromReturnsTheOnlyMatchElseThrows()
        {
            // These three trees give exactly one, zero and two children.
            var one = SaveTree("e");
            var none = SaveTree();
            var several = SaveTree("f", "g");
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                Assert.Equal("e", new CategoryByParentIdQuery(one.Id).SatisfyingElementFrom(repository.GetList()).Name);
                Assert.Throws<InvalidOperationException>(() => new CategoryByParentIdQuery(none.Id).SatisfyingElementFrom(repository.GetList()));
                Assert.Throws<InvalidOperationException>(() => new CategoryByParentIdQuery(several.Id).SatisfyingElementFrom(repository.GetList()));
            }
        }

        [Fact]
        public void DisposeFlushesChangesOnce()
        {
            var root = SaveTree();
            var repository = new NHibernateRepository<Category, int?>();
            // The change is made without an explicit save, so only a flush on Dispose can persist
            // it.
            repository.NHibernateSession.Get<Category>(root.Id).Name = "renamed";
            repository.Dispose();
            // A second Dispose must neither throw nor flush again.
            repository.Dispose();
            using (repository = new NHibernateRepository<Category, int?>())
                Assert.Equal("renamed", repository.NHibernateSession.Get<Category>(root.Id).Name);

            repository = new NHibernateRepository<Category, int?>();
            var session = repository.NHibernateSession;
            session.Get<Category>(root.Id).Name = "lost";
            // Another repository deletes the row that this session has modified but not yet
            // flushed.
            using (var other = new NHibernateRepository<Category, int?>())
                other.NHibernateSession.Delete(other.NHibernateSession.Get<Category>(root.Id));
            // The failing flush has to surface from Dispose, and the session must still end up
            // closed.
            Assert.ThrowsAny<HibernateException>(() => repository.Dispose());
            Assert.False(session.IsOpen);
        }

        [Fact]
        public void TreeLoadsLazily()
        {
            var root = SaveTree("h", "i");
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                var child = repository.GetList(new CategoryByParentIdQuery(root.Id)).ToList().First(c => c.Name == "h");
                // The parent stays an uninitialized proxy until its Name is read on the next line.
                Assert.False(NHibernateUtil.IsInitialized(child.ParentCategory));
                Assert.Equal(root.Name, child.ParentCategory.Name);
                // The parent's child collection is also loaded only when it is enumerated.
                Assert.False(NHibernateUtil.IsInitialized(child.ParentCategory.ChildCategory));
                Assert.Equal(new[] { "h", "i" }, child.ParentCategory.ChildCategory.Select(c => c.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void EntitiesWithOneSavedIdAreEqual()
        {
            var root = SaveTree();
            // An unsaved entity equals itself but not another unsaved one.
            var unsaved = new Category();
            Assert.Equal(unsaved, unsaved);
            Assert.NotEqual(new Category(), unsaved);
            // Entities with the same saved id are equal and hash alike, including a proxy from
            // Load.
            var saved = new Category { Id = root.Id };
            Assert.Equal(root, saved);
            Assert.Equal(root.GetHashCode(), saved.GetHashCode());
            using (var repository = new NHibernateRepository<Category, int?>())
                Assert.True(saved.Equals(repository.NHibernateSession.Load<Category>(root.Id)));
        }
    }
}
