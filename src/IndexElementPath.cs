/*
 * Represents one indexing step of an element path: it keeps a runtime type and an index value and
 * builds a LINQ expression that reads the indexed element from a target expression. For entity
 * collections the indexer is applied to the target's Collection property. For a DynamicObjectType
 * the indexer is looked up at run time and an InvalidMemberPathException is thrown when it is
 * missing. Otherwise the indexer is bound when the expression is built. Only the short type name
 * and the index are serialized, and the Type is rebuilt from the name after deserialization.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// <see cref="ElementPath"/> of type index
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0", Name = "IndexElementPath")]
    public sealed class IndexElementPath : ElementPath
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        internal IndexElementPath(Type type, object index)
        {
            // The index is not checked; its runtime type is what later selects the indexer
            // overload.
            ValidationHelper.IsNotNull(type, nameof(type));
            this.index = index;
            this.type = type;
            // Only this short name is a data member, so it is what OnDeserialized has to turn back
            // into the Type.
            typeName = ReflectionHelper.GetShortTypeName(this.type);
        }

        /// <summary>
        /// Gets the index used to access object.
        /// </summary>
        public object Index
        {
            get
            {
                return index;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Index 3, for example, gives "[3]", formatted with the current UI culture.
            return StringHelper.FormatCurrentUICulture("[{0}]", index);
        }

        /// <inheritdoc />
        internal override Expression BuildExpression(Expression target)
        {
            ValidationHelper.IsNotNull(target, nameof(target));

            // For an entity collection the indexer is taken from its Collection property rather
            // than from the target itself.
            if (TypeHelper.IsEntityCollection(type))
            {
                target = Expression.Property(target, target.Type.GetProperty("Collection"));
            }

            if (type is DynamicObjectType dynamicObject)
            {
                return CreateDynamicIndexerAccess(target, dynamicObject);
            }
            else
            {
                // Binds the "Item" indexer whose single parameter matches the index's runtime
                // type, so an int index selects this[int]; the index is embedded as a constant.
                return Expression.MakeIndex(target, target.Type.GetProperty("Item", new[] { Index.GetType() }), Expression.Constant(index).AsEnumerable());
            }
        }

        private static Expression CreateException(Expression targetType, DynamicObjectType dynamicObject)
        {
            var invoke = Expression.Call(
                                StringFormatMethod,
                                Expression.Constant(CoreResources.MemberPathIndexerDoesNotExists),
                                Expression.Constant(dynamicObject.OriginalPath),
                                Expression.Property(targetType, TypeFullNameProperty));
            // Throw is given type object so that both branches of the condition below have the
            // same type as PropertyInfo.GetValue.
            return Expression.Throw(Expression.New(InvalidMemberPathExceptionConstructor, invoke), typeof(object));
        }

        private Expression CreateDynamicIndexerAccess(Expression target, DynamicObjectType dynamicObject)
        {
            Expression getProperty;
            // The indexer is resolved from the actual runtime type of the target, because the
            // declared type of the expression cannot tell it.
            var type = Expression.Call(target, ObjectGetTypeMethod);
            getProperty = Expression.Call(type, GetPropertyMethod, Expression.Constant("Item"), Expression.NewArrayInit(typeof(Type), Expression.Constant(Index.GetType())));
            var propertyVariable = Expression.Variable(typeof(PropertyInfo));
            var assign = Expression.Assign(propertyVariable, getProperty);
            // Throws when no matching indexer exists; otherwise it calls GetValue with the index
            // boxed in an object array, so the block yields object.
            var condition = Expression.Condition(Expression.Equal(propertyVariable, Expression.Constant(null, propertyVariable.Type)),
                CreateException(type, dynamicObject),
                Expression.Call(propertyVariable, GetValueMethod, target, Expression.NewArrayInit(typeof(object), Expression.Constant(Index, typeof(object)))));
            return Expression.Block(new[] { propertyVariable }, assign, condition);
        }

        /// <summary>
        /// Restores the <see cref="Type"/> after deserialization.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The Type field is not serialized, so it is rebuilt here from the stored short name.
            this.type = ReflectionHelper.GetType(typeName, true);
        }

        [DataMember(Name = "Type")]
        private readonly string typeName;
        [DataMember(Name = "Index")]
        private readonly object index;
        private Type type;

        /// <summary>
        /// Reflection handles are cached once and reused by every generated expression; the Format
        /// overload takes the message plus two arguments, the original path and the type's
        /// FullName.
        /// </summary>
        private static readonly PropertyInfo TypeFullNameProperty = typeof(Type).GetProperty("FullName");
        private static readonly MethodInfo StringFormatMethod = typeof(string).GetMethod("Format", new Type[] { typeof(string), typeof(object), typeof(object) });
        private static readonly MethodInfo ObjectGetTypeMethod = typeof(object).GetMethod("GetType");
        private static readonly MethodInfo GetPropertyMethod = typeof(Type).GetMethod("GetProperty", new Type[] { typeof(string), typeof(Type[]) });
        private static readonly MethodInfo GetValueMethod = typeof(PropertyInfo).GetMethod("GetValue", new Type[] { typeof(object), typeof(object[]) });
        private static readonly ConstructorInfo InvalidMemberPathExceptionConstructor = typeof(InvalidMemberPathException).GetConstructor(new[] { typeof(string) });
    }
}
