using System;

namespace FendaVia.Em2s {
    /// <summary>
    /// Tag agganciato ad una <see cref="TEntity"/>
    /// </summary>
    public class AttachedEntityTag
        : IEquatable<AttachedEntityTag>, IEquatable<string> {

        /// <summary>
        /// Private, so every instance comes from Create and passes these checks.
        /// </summary>
        private AttachedEntityTag(string name, LocalizableString displayName) {
            // Null, empty or blank keys are rejected, so Name is never blank on a created tag and
            // the string comparisons can rely on a real key.
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            ValidationHelper.IsNotNull(displayName, nameof(displayName));
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// DisplayName
        /// </summary>
        public LocalizableString DisplayName { get; }

        /// <summary>
        /// Uguaglianza per questo tag
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator ==(AttachedEntityTag obj1, AttachedEntityTag obj2)
            => obj1 is null ? obj2 is null : obj2 is not null && obj1.Equals(obj2);

        /// <summary>
        /// Disuguaglianza per questo tag
        /// </summary>
        /// <param name="obj2"></param>
        /// <param name="obj1"></param>
        public static bool operator !=(AttachedEntityTag obj2, AttachedEntityTag obj1)
            => !(obj1 == obj2);

        /// <summary>
        /// Uguaglianza tra questo tag ed una stringa
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator ==(AttachedEntityTag obj1, string obj2)
            => !string.IsNullOrWhiteSpace(obj1?.Name) && string.Compare(
                obj1.Name, obj2, StringComparison.InvariantCultureIgnoreCase) == 0;

        /// <summary>
        /// Uguaglianza con questo tag
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator ==(string obj2, AttachedEntityTag obj1)
            => !string.IsNullOrWhiteSpace(obj1?.Name) && string.Compare(
                obj1.Name, obj2, StringComparison.InvariantCultureIgnoreCase) == 0;

        /// <summary>
        /// Implicit cast
        /// </summary>
        /// <param name="tag"></param>
        public static implicit operator string(AttachedEntityTag tag)
            => tag.Name;

        /// <summary>
        /// Diseguaglianza tra questo tag ed una stringa
        /// </summary>
        /// <param name="obj2"></param>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static bool operator !=(string obj2, AttachedEntityTag obj1)
            => !(obj1 == obj2);

        /// <summary>
        /// Diseguaglianza tra questo tag ed una stringa
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator !=(AttachedEntityTag obj1, string obj2)
            => !(obj1 == obj2);

        /// <summary>
        /// Crea un tag
        /// </summary>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static AttachedEntityTag Create(string name, LocalizableString displayName)
            => new AttachedEntityTag(name, displayName);

        /// <inheritdoc/>
        public bool Equals(AttachedEntityTag other) {
            if (other is null) {
                return false;
            }
            // A shortcut that gives the same result the name comparison would, without comparing.
            if (ReferenceEquals(this, other)) {
                return true;
            }
            // The invariant culture makes the result independent of the current thread culture;
            // only the key is compared, never DisplayName.
            return string.Compare(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            // Requires the exact same runtime type, so a string passed as object never equals a
            // tag here, even though Equals(string) would match it. This keeps object equality
            // symmetric with string.Equals.
            return obj.GetType() == GetType()
                ? Equals((AttachedEntityTag)obj) : false;
        }

        /// <inheritdoc/>
        public bool Equals(string other)
            => !string.IsNullOrWhiteSpace(Name) && string.Compare(Name, other, StringComparison.InvariantCultureIgnoreCase) == 0;

        /// <inheritdoc/>
        public override int GetHashCode() {
            // Uses the same invariant, case-insensitive comparer as Equals, so "Urgent" and
            // "URGENT" give the same hash and land in the same bucket of a dictionary or set.
            return (Name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name));
        }

        /// <inheritdoc/>
        public override string ToString() => Name;
    }
}
