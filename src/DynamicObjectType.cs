/*
 * A Type that stands in for a value reached through the DynamicObject indexer and records the path
 * used to reach it. Assembly, BaseType, FullName, UnderlyingSystemType, GetProperties and the
 * attribute flags answer as typeof(object) does. The other overridden members throw
 * NotSupportedException with one shared resource message, so reflection code can read only
 * object's shape and the OriginalPath.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace FendaVia.Em2s {

    /// <summary>
    /// Represent the type of an <see cref="object"/> accessed dynamically through the <see cref="DynamicObject.this[string]"/>.
    /// </summary>
    internal sealed class DynamicObjectType : Type {
        /// <summary>
        /// Always typeof(object), so a value reached by any path reports object's assembly, full
        /// name, attributes and a null base type.
        /// </summary>
        private readonly Type objectType;
        /// <summary>
        /// Only this field differs between instances; every delegated Type member returns the same
        /// result for each path.
        /// </summary>
        private readonly string originalPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicObjectType"/> class.
        /// </summary>
        /// <param name="originalPath">The path from the property object to which the <see cref="DynamicObject.this[string]"/> indexer is called.</param>
        /// <exception cref="ArgumentNullException"> When <paramref name="originalPath" /> is null.</exception>
        /// <exception cref="ArgumentException"> When <paramref name="originalPath" /> is empty or only consists of whitspace characters.</exception>
        public DynamicObjectType(string originalPath) {
            ValidationHelper.IsNotNullOrWhiteSpace(originalPath, "originalPath");

            this.originalPath = originalPath;
            objectType = typeof (object);
        }

        /// <summary>
        /// Gets the path from the property object to which the <see cref="DynamicObject.this[string]"/> indexer is called.
        /// </summary>
        public string OriginalPath {
            get {
                return originalPath;
            }
        }

        #region Type

        /// <summary>
        /// Same as <see cref="object.GetType()"/>.
        /// </summary>
        public override Assembly Assembly {
            get {
                // This is the assembly that defines System.Object, not the one that contains this
                // class.
                return objectType.Assembly;
            }
        }

        /// <summary>
        /// Unlike FullName, the assembly-qualified name, short name and namespace all throw, so
        /// name-based lookups fail instead of resolving to object.
        /// </summary>
        public override string AssemblyQualifiedName {
            get {
                throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
            }
        }

        public override Type BaseType {
            get {
                // Null for object, so a walk up the base types ends at once.
                return objectType.BaseType;
            }
        }

        public override string FullName {
            get {
                // Returns the same text for every path and does not agree with Name or Namespace,
                // which throw.
                return objectType.FullName;
            }
        }

        public override Guid GUID {
            get {
                throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
            }
        }

        public override Module Module {
            get {
                throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
            }
        }

        public override string Name {
            get {
                throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
            }
        }

        public override string Namespace {
            get {
                throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
            }
        }

        public override Type UnderlyingSystemType {
            get {
                // Type.Equals(Type) compares underlying system types, so it reports this instance
                // as equal to typeof(object).
                return objectType;
            }
        }

        /// <summary>
        /// No constructor can be found, so nothing can be created through this type.
        /// </summary>
        public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        /// <summary>
        /// Attribute queries throw, so code that inspects attributes must leave this type out
        /// before it asks.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override Type GetElementType() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override EventInfo GetEvent(string name, BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override EventInfo[] GetEvents(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override FieldInfo GetField(string name, BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override FieldInfo[] GetFields(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override Type GetInterface(string name, bool ignoreCase) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override Type[] GetInterfaces() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override MemberInfo[] GetMembers(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override MethodInfo[] GetMethods(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override Type GetNestedType(string name, BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override Type[] GetNestedTypes(BindingFlags bindingAttr) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr) {
            // The only member enumeration that works. object declares no public properties, so
            // with public instance flags the result is empty and a property walk finds nothing
            // beneath a dynamic value.
            return objectType.GetProperties(bindingAttr);
        }

        public override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        public override bool IsDefined(Type attributeType, bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override TypeAttributes GetAttributeFlagsImpl() {
            // Backs inherited flag checks such as IsClass, IsPublic, IsSealed and IsInterface,
            // which answer as they do for System.Object.
            return objectType.Attributes;
        }

        protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        /// <summary>
        /// Single lookups by name throw even though GetProperties works, so callers must enumerate
        /// instead of requesting one member.
        /// </summary>
        protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers) {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        /// <summary>
        /// These predicates throw, so inherited checks that call them, such as IsArray, IsByRef,
        /// IsPointer, IsPrimitive, HasElementType and IsCOMObject, also throw on this type.
        /// </summary>
        protected override bool HasElementTypeImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override bool IsArrayImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override bool IsByRefImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override bool IsCOMObjectImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override bool IsPointerImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        protected override bool IsPrimitiveImpl() {
            throw new NotSupportedException(CoreResources.DynamicObjectNotSupported);
        }

        #endregion
    }
}
