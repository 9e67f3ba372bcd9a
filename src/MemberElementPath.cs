/*
 * Represents one named property or field step of a member path and builds the LINQ expression that
 * reads that member from a target expression. It survives data-contract serialization by storing
 * only the reflected type's short name and the member name, and OnDeserialized looks the
 * MemberInfo up again by walking the type hierarchy. BuildExpression unwraps entity references and
 * casts the target to the member's reflected type. It then emits a direct property or field access
 * or, for a DynamicPropertyInfo, a run-time lookup that throws when the property is absent.
 */
namespace FendaVia.Em2s {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Runtime.Serialization;

  [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0", Name = "MemberElementPath")]
  public sealed class MemberElementPath : ElementPath {
    
    /// <summary>
    /// Reflection handles resolved once and shared by every dynamic-property expression, letting
    /// the compiled code call GetType, Type.GetProperty(string), PropertyInfo.GetValue(object),
    /// three-argument string.Format and the InvalidMemberPathException(string) constructor.
    /// </summary>
    private static readonly PropertyInfo TypeFullNameProperty = typeof(Type).GetProperty("FullName");
    private static readonly MethodInfo StringFormatMethod = typeof(string).GetMethod("Format", new[] { typeof(string), typeof(object), typeof(object), typeof(object) });
    private static readonly MethodInfo ObjectGetTypeMethod = typeof(object).GetMethod("GetType");
    private static readonly MethodInfo GetPropertyMethod = typeof(Type).GetMethod("GetProperty", new[] { typeof(string) });
    private static readonly MethodInfo GetValueMethod = typeof(PropertyInfo).GetMethod("GetValue", new[] { typeof(object) });
    private static readonly ConstructorInfo InvalidMemberPathExceptionConstructor = typeof(InvalidMemberPathException).GetConstructor(new[] { typeof(string) });

    /// <summary>
    /// Only these two strings are serialized; member is not a data member and is rebuilt from them
    /// in OnDeserialized.
    /// </summary>
    [DataMember(Name = "Type")]
    private readonly string type;
    [DataMember(Name = "Name")]
    private readonly string name;
    private MemberInfo member;

    /// <summary>
    /// ReflectedType is stored rather than DeclaringType, so an inherited member keeps the type it
    /// was looked up on, which is also the type BuildExpression casts targets to.
    /// </summary>
    internal MemberElementPath(MemberInfo member) {
      ValidationHelper.IsNotNull(member, nameof(member));
      this.member = member;
      this.type = ReflectionHelper.GetShortTypeName(member.ReflectedType);
      this.name = member.Name;
    }

    public MemberInfo Member => this.member;

    public override string ToString() {
      return this.name;
    }

    // Внутренние методы
    internal override Expression BuildExpression(Expression target) {
      ValidationHelper.IsNotNull(target, nameof(target));
      // An entity reference target is replaced by its Instance property, so the member is read
      // from the referenced object rather than from the reference wrapper.
      if (TypeHelper.IsEntityReference(target.Type)) {
        target = Expression.Property(target, target.Type.GetProperty("Instance"));
      }
      // Casting is needed when the target's static type is a base class or object; if the run-time
      // object is not of the reflected type the compiled code throws InvalidCastException.
      if (target.Type != this.member.ReflectedType) {
        target = Expression.Convert(target, this.member.ReflectedType);
      }
      // DynamicPropertyInfo is itself a PropertyInfo (FromString stores it in a PropertyInfo
      // variable), so this test must come before the PropertyInfo test or the dynamic case would
      // compile as a static property access.
      if (this.member is DynamicPropertyInfo dynamicProperty) {
        return CreateDynamicPropertyAccess(target, dynamicProperty);
      }
      if (this.member is PropertyInfo propertyInfo) {
        return Expression.Property(target, propertyInfo);
      }
      // A member that is neither a property nor a field fails this cast with InvalidCastException.
      return Expression.Field(target, (FieldInfo)this.member);
    }

    /// <summary>
    /// The emitted block looks the property up by name on the target's run-time type and keeps it
    /// in a local so the lookup runs once. It then either reads the property with
    /// PropertyInfo.GetValue or throws, so the block's result is typed object.
    /// </summary>
    private static Expression CreateDynamicPropertyAccess(Expression target, DynamicPropertyInfo dynamicProperty) {
      Expression targetTypeExpression = Expression.Call(target, ObjectGetTypeMethod);
      Expression actualMember = Expression.Call(targetTypeExpression, GetPropertyMethod, Expression.Constant(dynamicProperty.Name));
      ParameterExpression propertyVariable = Expression.Variable(typeof(PropertyInfo));
      Expression propertyFetchingExpression = Expression.Assign(propertyVariable, actualMember);
      Expression targetReferenceExpression = Expression.Condition(
        Expression.Equal(propertyVariable, Expression.Constant(null, propertyVariable.Type)),
        CreateException(targetTypeExpression, dynamicProperty),
        Expression.Call(propertyVariable, GetValueMethod, target));
      return Expression.Block(
        new[] { propertyVariable },
        propertyFetchingExpression,
        targetReferenceExpression);
    }

    /// <summary>
    /// The throw is given type object so it matches the GetValue branch of the conditional; the
    /// message is formatted with the property name, the run-time type's full name and the original
    /// text path.
    /// </summary>
    private static Expression CreateException(Expression targetType, DynamicPropertyInfo dynamicProperty) {
      Expression messageExpression = Expression.Call(
        StringFormatMethod,
        Expression.Constant(CoreResources.MemberPathPropertyDoesNotExists),
        Expression.Constant(dynamicProperty.Name),
        Expression.Property(targetType, TypeFullNameProperty),
        Expression.Constant(dynamicProperty.OriginalPath));
      return Expression.Throw(
        Expression.New(InvalidMemberPathExceptionConstructor, messageExpression),
        typeof(object));
    }

    /// <summary>
    /// Searches declared instance members, public or not, on the type and then on each base type,
    /// so an inherited private field is found on the class that declares it. Returns null when no
    /// type in the chain has the name; SingleOrDefault throws if one type declares several members
    /// with that name.
    /// </summary>
    private static MemberInfo GetMember(Type type, string name) {
      MemberInfo result = type.GetMember(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SingleOrDefault();
      if (result != null)
        return result;
      if (type.BaseType == null)
        return null;
      return GetMember(type.BaseType, name);
    }

    // Методы обработки сериализации
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) {
      // Restores member from the serialized type and name; a name found nowhere in the hierarchy
      // stops deserialization with InvalidOperationException.
      Type reflectedType = ReflectionHelper.GetType(this.type, true);
      this.member = GetMember(reflectedType, this.name);
      if (this.member == null) {
        throw new InvalidOperationException(CoreResources.MemberNotFound.FormatCurrentCulture(this.name, reflectedType.FullName));
      }
    }
  }
}
