/*
 * Identifies an entity stored inside another by pairing the container's key with the member path
 * from it. Keys are equal when the container keys are equal and the paths are equivalent.
 */
using System;

namespace FendaVia.Em2s {
    /// <summary>
    ///   Key of an embedded entity.
    /// </summary>
    public sealed class EmbeddedEntityKey : IEntityKey {
        private readonly IEntityKey containerKey;
        private readonly MemberPath path;
        /// <summary>
        /// Computed on the first GetHashCode and reused afterwards, so the container key and the
        /// path's text must not change after that call.
        /// </summary>
        private int? hashCode;

        public EmbeddedEntityKey(IEntityKey containerKey, MemberPath path) {
            ValidationHelper.IsNotNull(containerKey, "containerKey");
            ValidationHelper.IsNotNull(path, "path");

            this.containerKey = containerKey;
            this.path = path;
        }

        public override int GetHashCode() {
            if (!hashCode.HasValue) {
                // XOR of the two hashes. The path is hashed through its ToString text, so
                // equivalent paths must render the same text for equal keys to share a hash.
                hashCode = containerKey.GetHashCode() ^ path.ToString().GetHashCode();
            }
            return hashCode.Value;
        }

        public override bool Equals(object obj) {
            var key = obj as EmbeddedEntityKey;
            if (key == null) {
                return false;
            }

            // Null or any other key type is unequal. Paths are compared by equivalence, not by
            // reference.
            if (!path.IsEquivalentTo(key.path)) {
                return false;
            }

            return containerKey.Equals(key.containerKey);
        }
    }
}
