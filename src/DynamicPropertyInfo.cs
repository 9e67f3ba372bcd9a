using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace FendaVia.Em2s {
    /// <summary>
    /// Represent the property accessed dynamically through the <see cref="DynamicObject.this[string]"/>.
    /// </summary>
    internal sealed class DynamicPropertyInfo : PropertyInfo {
        /// <summary>
        /// Only name, reflected type, property type and path are supported; every other member
        /// throws NotSupportedException.
        /// </summary>
        private readonly Type reflectedType;
        private readonly string name;
        private readonly string originalPath;

        /// <summary>
        /// Initializes a new instance of <see cref="DynamicPropertyInfo"/> class.
        /// </summary>
        /// <param name="reflectedType">The type of the object to which the <see cref="DynamicObject.this[string]"/> indexer is called.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="originalPath">The path from the property object to which the <see cref="DynamicObject.this[string]"/> indexer is called.</param>
        /// <exception cref="ArgumentNullException"> When <paramref name="reflectedType" /> or <paramref name="name" /> or <paramref name="originalPath" /> is null.</exception>
        /// <exception cref="ArgumentException"> When <paramref name="name" /> is or <paramref name="originalPath" /> is empty or only consists of whitspace characters.</exception>
        public DynamicPropertyInfo(Type reflectedType, string name, string originalPath) {
            ValidationHelper.IsNotNull(reflectedType, "reflectedType");
            // Name and path must hold visible text; null or whitespace are rejected before any
            // field is set.
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNullOrWhiteSpace(originalPath, "originalPath");

            this.reflectedType = reflectedType;
            this.name = name;
            this.originalPath = originalPath;
        }

        /// <summary>
        /// Gets the path from the property object to which the <see cref="DynamicObject.this[string]"/> indexer is called.
        /// </summary>
        public string OriginalPath {
            get {
                return originalPath;
            }
        }

        #region PropertyInfo

        public override PropertyAttributes Attributes {
            get {
                throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
            }
        }

        public override bool CanRead {
            get {
                throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
            }
        }

        public override bool CanWrite {
            get {
                throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
            }
        }

        public override Type DeclaringType {
            get {
                throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
            }
        }

        public override string Name {
            get {
                // Property names come from the path segment, so two instances with the same name
                // may still differ by OriginalPath.
                return name;
            }
        }

        public override Type PropertyType {
            get {
                // The property type is always object, since the value's real type is unknown until
                // run time.
                return typeof (object);
            }
        }

        public override Type ReflectedType {
            get {
                // The type the indexer was called on, not a declaring type; DeclaringType throws
                // instead.
                return reflectedType;
            }
        }

        public override MethodInfo[] GetAccessors(bool nonPublic) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override object[] GetCustomAttributes(bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override MethodInfo GetGetMethod(bool nonPublic) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override ParameterInfo[] GetIndexParameters() {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override MethodInfo GetSetMethod(bool nonPublic) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) {
            // Values cannot be read or written through this object; access has to go through the
            // dynamic indexer.
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override bool IsDefined(Type attributeType, bool inherit) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) {
            throw new NotSupportedException(CoreResources.DynamicPropertyNotSupported);
        }

        #endregion
    }
}
