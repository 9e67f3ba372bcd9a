/*
 * Holds a chain of element paths resolved against a root type and compiles it into cached
 * delegates that read or write the value at the end of the chain. FromString tokenises text such
 * as Orders[0].Name with StringPathReader, resolving each member or indexer step by reflection and
 * falling back to dynamic elements when nothing matches. The getter null-checks each reference
 * step and returns null or a default instead of throwing, and GetValue then unwraps time-stamped
 * properties and entity references. SetValue compiles one of three writers chosen by the type at
 * the end of the path. Only the element list and root type name are serialized; the delegates,
 * return type and string form are rebuilt lazily.
 */
namespace FendaVia.Em2s {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using System.Globalization;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Runtime.Serialization;
  using System.Text;

  [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
  public sealed class MemberPath : IReadOnlyList<ElementPath> {

    /// <summary>
    /// Reflection handles used by the compiled time-stamped setter: the current time in seconds,
    /// the factory that creates a missing property object, and ITimeStampedProperty.AddValue.
    /// </summary>
    private static readonly PropertyInfo UtcNowInSecondsProperty = typeof(DateTimeHelper).GetProperty("UtcNowInSeconds", BindingFlags.Public | BindingFlags.Static);
    private static readonly MethodInfo InstantiateOrGetUninitializedMethod = typeof(ReflectionHelper).GetMethod("InstantiateOrGetUninitialized", BindingFlags.Public | BindingFlags.Static);
    private static readonly MethodInfo AddValueMethod = typeof(ITimeStampedProperty).GetMethod("AddValue");

    /// <summary>
    /// Only the element list and the root type name are serialized; the other fields are caches
    /// rebuilt on demand, and type is restored in OnDeserialized.
    /// </summary>
    [DataMember(Name = "Path")]
    private readonly List<ElementPath> path;
    [DataMember(Name = "Type")]
    private readonly string typeName;
    private Type type;

    /// <summary>
    /// Compiled on first use; setValueDelegate is a plain Delegate because its value parameter type
    /// depends on which of SetValue's branches built it.
    /// </summary>
    private Func<object, object> getValueDelegate;
    private Delegate setValueDelegate;
    private Type returnType;
    private string stringPath;

    internal MemberPath(IReadOnlyList<ElementPath> elements, Type type) {
      ValidationHelper.AllItemsAreNotNull(elements, nameof(elements));
      ValidationHelper.IsNotNull(type, nameof(type));
      // An empty path is not allowed: ToString reads path[0] and the getter starts at element 0.
      Contract.Requires(elements.Count > 0);

      // ToList copies the elements into a new list, so later changes to the caller's list do not
      // affect this path.
      this.path = elements.ToList();
      this.type = type;
      this.typeName = ReflectionHelper.GetShortTypeName(this.type);
    }

    /// <summary>
    /// The return type is only known once the getter expression is built, so reading this property
    /// compiles the getter if needed.
    /// </summary>
    public Type ReturnType {
      get {
        BuildGetValueDelegateIfNeed();
        return returnType;
      }
    }

    public int Count => path.Count;
    internal Type Type => type;

    public ElementPath this[int index] => path[index];

    public static MemberPath FromString(string path, Type type) {
      ValidationHelper.IsNotNullOrWhiteSpace(path, nameof(path));
      ValidationHelper.IsNotNull(type, nameof(type));

      // Tokens arrive in order with their kind; for Orders[0].Name the reader yields Orders as a
      // member, 0 as an index and Name as a member.
      StringPathReader reader = new StringPathReader(path);
      List<ElementPath> elements = new List<ElementPath>();
      Type currentType = type;
      string token = reader.ReadNextToken();
      while (token != null) {
        // For a member token, properties of the current type with that name are disambiguated by
        // FindProperty. When none is found, the step becomes a DynamicPropertyInfo that is
        // resolved on the run-time object.
        if (reader.CurrentElement == StringPathReaderElementType.Member) {
          PropertyInfo propertyInfo = FindProperty(currentType, ReflectionHelper.GetProperties(currentType).Where(prop => prop.Name == token).ToArray());
          if (propertyInfo == null) {
            propertyInfo = new DynamicPropertyInfo(currentType, token, path);
          }
          elements.Add(new MemberElementPath(propertyInfo));
          currentType = propertyInfo.PropertyType;
        } else {
          Type indexerType;
          object index;
          // The index kind is decided by the first character only: 3 selects an int indexer and
          // key a string one, while a token such as 3a starts with a digit and makes
          // Convert.ToInt32 throw FormatException.
          if (char.IsDigit(token[0])) {
            indexerType = typeof(int);
            index = Convert.ToInt32(token, CultureInfo.InvariantCulture);
          } else {
            indexerType = typeof(string);
            index = token;
          }
          // An entity collection is indexed through its Collection property, as IndexElementPath does.
          Type indexedType = TypeHelper.IsEntityCollection(currentType) ? currentType.GetProperty("Collection").PropertyType : currentType;
          // Looks for an Item indexer with exactly one parameter of the chosen type. Without one,
          // the step indexes a DynamicObjectType and the following steps start from object.
          PropertyInfo propertyInfo = FindProperty(indexedType, ReflectionHelper.GetProperties(indexedType).Where(prop => prop.Name == "Item" && prop.GetIndexParameters().Length == 1 && prop.GetIndexParameters()[0].ParameterType == indexerType).ToArray());
          if (propertyInfo == null) {
            elements.Add(new IndexElementPath(new DynamicObjectType(path), index));
            currentType = typeof(object);
          } else {
            // The element receives currentType, not indexedType, while the next step's type comes
            // from the indexer's return type.
            elements.Add(new IndexElementPath(currentType, index));
            currentType = propertyInfo.PropertyType;
          }
        }
        token = reader.ReadNextToken();
      }

      return new MemberPath(elements, type);
    }

    public object GetValue(object instance) {
      ValidationHelper.IsNotNull(instance, nameof(instance));

      BuildGetValueDelegateIfNeed();
      object result = getValueDelegate(instance);
      // A time-stamped property yields the value it reports for
      // DateTimeHelper.UtcMaxValueInSeconds, or null when it reports none. An entity reference
      // yields its Id, and any other result is returned unchanged.
      ITimeStampedProperty property = result as ITimeStampedProperty;
      if (property != null) {
        ITimeStampedValue value = property.GetValue(DateTimeHelper.UtcMaxValueInSeconds);
        return value?.Value;
      }
      IEntityReference entityReference = result as IEntityReference;
      if (entityReference != null) {
        return entityReference.Id;
      }
      return result;
    }

    public void SetValue(object instance, object value) {
      ValidationHelper.IsNotNull(instance, nameof(instance));

      if (this.setValueDelegate == null) {
        // Unlike the getter, this parameter is typed as the root type and the chain has no null
        // checks, so every intermediate step must be non-null when the delegate runs.
        ParameterExpression instanceParameter = Expression.Parameter(type, "instance");
        Expression currentExpression = instanceParameter;
        foreach (var path in this.path) {
          currentExpression = path.BuildExpression(currentExpression);
        }
        // At a time-stamped end point, the property object is created when null and assigned back
        // through the path. It then receives the value stamped with the current time via AddValue.
        if (TypeHelper.IsTimeStamped(currentExpression.Type)) {
          if (!ReflectionHelper.IsInstantiable(currentExpression.Type)) {
            throw new InvalidOperationException(CoreResources.TypeNotInstantiableException.FormatCurrentCulture(currentExpression.Type.FullName, this.ToString()));
          }
          ParameterExpression valueParameter = Expression.Parameter(typeof(object), "value");
          Expression instanceCreationExpression = Expression.Call(InstantiateOrGetUninitializedMethod, Expression.Constant(currentExpression.Type));
          instanceCreationExpression = Expression.Convert(instanceCreationExpression, currentExpression.Type);
          // Assigning to the path's last expression requires it to be writable, such as a settable
          // property or a field.
          Expression instanceInitializingExpression = Expression.Assign(currentExpression, instanceCreationExpression);
          instanceInitializingExpression = Expression.IfThen(
            Expression.Equal(currentExpression, Expression.Constant(null)),
            instanceInitializingExpression);

          var timeProperty = Expression.Property(null, UtcNowInSecondsProperty);
          var methodCallExpression = Expression.Call(currentExpression, AddValueMethod, timeProperty, valueParameter);

          instanceInitializingExpression = Expression.Block(
            instanceInitializingExpression, methodCallExpression);
          var lambda = Expression.Lambda(
            instanceInitializingExpression, instanceParameter, valueParameter);
          this.setValueDelegate = lambda.Compile();
        } else if (TypeHelper.IsEntityReference(currentExpression.Type)) {
          var valueParameter = Expression.Parameter(typeof(object), "value");
          var idAssignExpression = Expression.Assign(Expression.Property(currentExpression, "Id"), Expression.Convert(valueParameter, typeof(Guid?)));
          var instanceType = ((PropertyInfo)((MemberExpression)currentExpression).Member).PropertyType.GetGenericArguments()[0];
          var instanceAssignExpression = Expression.Assign(Expression.Property(currentExpression, "Instance"), Expression.Convert(valueParameter, instanceType));
          Expression instanceInitializingExpression = Expression.IfThenElse(
            Expression.IsTrue(Expression.Property(currentExpression, "IsEmbedded")), instanceAssignExpression, idAssignExpression);
          var lambda = Expression.Lambda(
            instanceInitializingExpression, instanceParameter, valueParameter);
          this.setValueDelegate = lambda.Compile();
        } else {
          // For a plain end point the value parameter has the end type, so DynamicInvoke must
          // receive a value assignable to it.
          var valueParameter = Expression.Parameter(currentExpression.Type, "value");
          Expression assignExpression = Expression.Assign(currentExpression, valueParameter);
          var lambda = Expression.Lambda(
            assignExpression, instanceParameter, valueParameter);
          this.setValueDelegate = lambda.Compile();
        }
      }
      // DynamicInvoke is needed because each branch compiles a delegate with different parameter
      // types.
      setValueDelegate.DynamicInvoke(instance, value);
    }

    /// <summary>
    /// Paths are equivalent when their string forms match, so paths over different root types with
    /// the same text compare equal.
    /// </summary>
    public bool IsEquivalentTo(MemberPath path) {
      if (this.ToString() == path.ToString()) {
        return true;
      }
      return false;
    }

    public override string ToString() {
      // The string form is built once and cached. A dot precedes each member element after the
      // first, while other elements are appended directly with their own ToString.
      if (stringPath == null) {
        StringBuilder result = new StringBuilder();
        result.Append(path[0].ToString());
        for (int i = 1; i < path.Count; i++) {
          if (path[i] is MemberElementPath) {
            result.Append(".");
          }
          result.Append(path[i].ToString());
        }
        stringPath = result.ToString();
      }
      return stringPath;
    }

    public IEnumerator<ElementPath> GetEnumerator() {
      return this.path.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    private enum StringPathReaderElementType { Member, Index }
    
    private sealed class StringPathReader {

      private int currentPosition;
      private string path;
      private StringPathReaderElementType currentElement;

      public StringPathReader(string path) {
        this.currentPosition = 0;
        this.path = path;
      }

      public StringPathReaderElementType CurrentElement => currentElement;

      /// <summary>
      /// Returns null at end of input. Otherwise it reads up to the next dot or bracket, marks the
      /// token Index only when it is closed by ], and skips one following separator.
      /// </summary>
      public string ReadNextToken() {
        if (currentPosition == path.Length)
          return null;

        if (path[currentPosition] == '[') {
          currentPosition++;
        }

        StringBuilder builder = new StringBuilder();
        currentElement = StringPathReaderElementType.Member;
        while (currentPosition < path.Length) {
          char ch = path[currentPosition];
          if (ch == '.') {
            currentPosition++;
            break;
          } else if (ch == ']') {
            currentElement = StringPathReaderElementType.Index;
            currentPosition++;
            break;
          } else if (ch == '[') {
            currentPosition++;
            break;
          }
          builder.Append(ch);
          currentPosition++;
        }
        // After a closing bracket, this consumes the dot or opening bracket that follows, so
        // Orders[0].Name and Items[0][1] both resume at the next token.
        if (currentPosition < path.Length) {
          if (path[currentPosition] == '[') {
            currentPosition++;
          } else if (path[currentPosition] == '.') {
            currentPosition++;
          }
        }
        return builder.ToString();
      }
    }
    
    /// <summary>
    /// Chooses among properties sharing a name: a single candidate wins, otherwise the one declared
    /// on the type itself. For interfaces it searches their inherited interfaces, then it moves to
    /// the base type, returning null when the chain ends without a match, including when there are
    /// no candidates.
    /// </summary>
    private static PropertyInfo FindProperty(Type type, IReadOnlyList<PropertyInfo> properties) {
      if (type == null) {
        return null;
      }
      if (properties.Count() == 1) {
        return properties.Single();
      }
      foreach (PropertyInfo result in properties) {
        if (result.DeclaringType == type) {
          return result;
        }
      }
      if (type.IsInterface) {
        foreach (Type interfaceType in type.GetInterfaces()) {
          PropertyInfo result = FindProperty(interfaceType, properties);
          if (result != null) {
            return result;
          }
        }
      }
      return FindProperty(type.BaseType, properties);
    }

    // Закрытые методы
    private void BuildGetValueDelegateIfNeed() {
      // Compiles a Func<object, object> that casts the argument to the root type, walks the path
      // with null propagation and boxes value-type results; returnType keeps the unboxed end type.
      if (this.getValueDelegate == null) {
        ParameterExpression instanceParameter = Expression.Parameter(typeof(object), "instance");
        Expression coreExpression = BuildExpression(Expression.Convert(instanceParameter, type), 0);
        returnType = coreExpression.Type;
        if (returnType.IsValueType) {
          coreExpression = Expression.Convert(coreExpression, typeof(object));
        }
        Expression<Func<object, object>> lambda = Expression.Lambda<Func<object, object>>(
          coreExpression, instanceParameter);
        this.getValueDelegate = lambda.Compile();
      }
    }

    /// <summary>
    /// Value-type results go straight to the next step. Each reference-type result is stored in a
    /// local, and when it is null the rest of the chain is skipped and the default of the final
    /// type is returned; for A.B.Count with A null the getter returns 0 instead of throwing.
    /// </summary>
    private Expression BuildExpression(Expression current, int index) {
      Expression result = path[index].BuildExpression(current);
      if (result.Type.IsValueType) {
        if (index + 1 == path.Count)
          return result;
        return BuildExpression(result, index + 1);
      }

      ParameterExpression valueParameter = Expression.Variable(result.Type);
      Expression resultFetchingExpression = Expression.Assign(valueParameter, result);
      Expression nextExpression;
      if (index + 1 == path.Count)
        nextExpression = valueParameter;
      else
        nextExpression = BuildExpression(valueParameter, index + 1);
      Expression nullCheckingExpression = Expression.Condition(
        Expression.Equal(valueParameter, Expression.Constant(null, valueParameter.Type)),
        Expression.Default(nextExpression.Type),
        nextExpression);
      return Expression.Block(new[] { valueParameter }, resultFetchingExpression, nullCheckingExpression);
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) {
      // Restores the root type from its serialized short name; the cached delegates and string
      // form are rebuilt on first use.
      this.type = ReflectionHelper.GetType(this.typeName, true);
    }
  }
}
