/*
 * Base for one step of a path, which builds an expression for the element it selects from a target
 * expression. The internal constructor keeps subclasses inside this assembly, and KnownType lets
 * the data contract serializer handle both subclasses.
 */
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace FendaVia.Em2s {
    [DataContract(Namespace = "http://schemas.vendor.example/em2s/1.0.0", Name = "ElementPath")]
    [KnownType(typeof (MemberElementPath))]
    [KnownType(typeof (IndexElementPath))]
    public abstract class ElementPath {
        internal ElementPath() {
        }

        internal abstract Expression BuildExpression(Expression target);
    }
}
