/*
 * Saves a three-category tree, then reads it back through separate repositories and prints the
 * results. Each using block opens its own repository, so the reads in later blocks go back to the
 * database instead of reusing the objects saved in the first block.
 */
using System;
using System.Linq;
using DataAccess.Domain.Entities;
using DataAccess.NHDal;
using DataAccess.Repository.Query;

namespace Example
{
    class Program
    {
        static void Main()
        {
            int? rootId;
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                var root = new Category { Name = "Home" };
                repository.NHibernateSession.Save(root);
                repository.NHibernateSession.Save(new Category { Name = "Kitchen", ParentCategory = root });
                repository.NHibernateSession.Save(new Category { Name = "Garden", ParentCategory = root });
                // Only the id is kept past the block. The Increment generator in CategoryMap sets
                // it during Save.
                rootId = root.Id;
            }
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                Console.WriteLine("All: " + string.Join(", ", repository.GetList().Select(c => c.Name).ToList()));
                Console.WriteLine("Children of Home: " + string.Join(", ", repository.GetList(new CategoryByParentIdQuery(rootId)).Select(c => c.Name).ToList()));
                // Null as the parent id selects the categories that have no parent.
                Console.WriteLine("Top level: " + string.Join(", ", repository.GetList(new CategoryByParentIdQuery(null)).Select(c => c.Name).ToList()));
                // Filters the full list in memory and expects exactly one top-level category. The
                // tests show it throws InvalidOperationException when none or several match, so
                // this fails if the database already holds other top-level rows.
                Console.WriteLine("The one top level: " + new CategoryByParentIdQuery(null).SatisfyingElementFrom(repository.GetList()).Name);
            }
            using (var repository = new NHibernateRepository<Category, int?>())
            {
                var child = repository.GetList(new CategoryByParentIdQuery(rootId)).ToList().First();
                // ParentCategory and its ChildCategory are loaded lazily, so these reads have to
                // stay inside the using block while the session is open.
                Console.WriteLine(child.Name + "'s parent: " + child.ParentCategory.Name + ", with " + child.ParentCategory.ChildCategory.Count + " children");
            }
        }
    }
}
