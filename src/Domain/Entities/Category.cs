/*
 * Models one node of a category tree, keyed by a nullable int, with a name, a link up to its
 * parent and a list of its children; members are virtual so NHibernate can proxy them for lazy
 * loading.
 */
using System;
using System.Collections.Generic;
using DataAccess.Domain.EntityBase;

namespace DataAccess.Domain.Entities
{
    public class Category :SingleKeyEntity<int?>
    {
        private string name;
        /// <summary>
        /// Null marks a top-level category, which CategoryByParentIdQuery selects when it is given
        /// no parent id.
        /// </summary>
        private Category parentCategory;
        private IList<Category> childCategory;
        public virtual String Name{
            get{return name;}
            set{name = value;}
        }
        public virtual Category ParentCategory
        {
            get { return parentCategory; }
            set { parentCategory = value; }
        }
        public virtual IList<Category> ChildCategory
        {
            get { return childCategory; }
            set { childCategory = value; }
        }

    }
}
