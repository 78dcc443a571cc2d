/*
 * Maps Category with an Increment id, a name, a parent reference, and an inverse child collection
 * keyed on the same ParentCategory_id column.
 */
using FluentNHibernate.Mapping;
using DataAccess.Domain.Entities;

namespace DataAccess.NHDal.Maps
{
    public class CategoryMap : ClassMap<Category>
    {
        public CategoryMap()
        {
            Id(x => x.Id).GeneratedBy.Increment();
            Map(x => x.Name);
            References(x => x.ParentCategory).Column("ParentCategory_id");
            HasMany(x => x.ChildCategory).KeyColumn("ParentCategory_id").Inverse();
        }
    }
}
