/*
 * Selects categories by parent: given an id, it matches the direct children of that parent; given
 * null, it matches top-level categories.
 */
using System;
using System.Linq.Expressions;
using NHibernate.Linq;
using NHibernate.Criterion;
using DataAccess.Repository.Abstract;
using DataAccess.Domain.Entities;

namespace DataAccess.Repository.Query
{
    public class CategoryByParentIdQuery: QueryBase<Category>
    {
        private int? parentCategoryId;
        public CategoryByParentIdQuery(int?  parentCategoryId) {
            this.parentCategoryId = parentCategoryId;
        }


        //get all records whose parent category is the given one, or the top-level ones when none is given
        public override Expression<Func<Category,bool>> MatchingCriteria {
            get {
                if (parentCategoryId != null)
                {
                    return category => category.ParentCategory.Id == parentCategoryId;
                }
                else
                {
                    // Both a missing parent and a parent whose Id is null count as top level, so
                    // new CategoryByParentIdQuery(null) matches either case.
                    return category => category.ParentCategory == null || category.ParentCategory.Id==null;
                }
            }
        }
    }
}
