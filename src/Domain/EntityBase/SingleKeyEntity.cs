using System;

namespace DataAccess.Domain.EntityBase
{
    /// <summary>
    /// Entity with a single identifier.
    /// </summary>
    public abstract class SingleKeyEntity<TId>
    {
        /// <summary>
        /// identifier of value type in database.
        /// virtual necessary for 'lazy loading'
        /// </summary>
        public virtual TId Id { get; set; }

        #region Equality

        public override bool Equals(object obj) { return Equals(obj as SingleKeyEntity<TId>); }

        /// <summary>
        /// if the identifier has its default value the object is considered transient.
        /// </summary>
        /// <param name="obj">instance to be checked</param>
        /// <returns>true if the instance is not null and has the default identifier, otherwise false.</returns>
        private static bool IsTransient(SingleKeyEntity<TId> obj) { return obj != null && Equals(obj.Id, default(TId)); }
        private System.Type GetUnproxiedType() { return GetType(); }
        public virtual bool Equals(SingleKeyEntity<TId> other) {

            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Unsaved entities never equal anything but themselves, since their default ids carry
            // no identity.
            if (!IsTransient(this) && !IsTransient(other) && Equals(Id, other.Id)) {
                var otherType = other.GetUnproxiedType();
                var thisType = GetUnproxiedType();
                // Either direction of assignability counts, so a subclass instance and its base
                // with the same id compare equal.
                return thisType.IsAssignableFrom(otherType) ||
                       otherType.IsAssignableFrom(thisType);
            }
            return false;
        }

        public override int GetHashCode() {
            // A transient entity falls back to reference hashing; saving it changes its hash, so
            // it should not sit in a hashed set across the save.
            if (Equals(Id, default(TId)))
                return base.GetHashCode();
            return Id.GetHashCode();
        }

        #endregion
    }
}
