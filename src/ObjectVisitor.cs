/*
 * Walks an object graph by reflection and reports what it finds through overridable hooks. Visit
 * records the root and starts the walk. VisitObject iterates the members that ObjectHelper selects
 * for the context, and the private Visit sorts each value into plain value, enum, binary, entity
 * reference, collection or inner object, recursing where needed. A stack of path elements is
 * pushed and popped around every member and collection element, so CurrentPath gives the position
 * being visited. Objects already seen in the current walk are skipped, which stops cycles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s
{
   internal abstract class ObjectVisitor
   {
      /// <summary>
      /// These non-primitive types are reported as simple values. They are matched with
      /// IsAssignableFrom, so any Geometry subclass counts too.
      /// </summary>
      private static readonly Type[] managedTypes =
         new[]
         {
            typeof(string),
            typeof(DateTime),
            typeof(TimeSpan),
            typeof(Guid),
            typeof(Geometry),
         };
      /// <summary>
      /// Holds the innermost element on top; CurrentPath reverses it to give root-first order.
      /// </summary>
      private readonly Stack<ElementPath> memberPath;
      private IObjectBase initialObjectVisited;


      protected ObjectVisitor()
      {
         memberPath = new Stack<ElementPath>();
      }


      /// <summary>
      /// Only meaningful during a Visit call, because the root object is cleared when Visit
      /// returns.
      /// </summary>
      public MemberPath CurrentPath
      {
         get { return new MemberPath(memberPath.Reverse().ToArray(), initialObjectVisited.GetType()); }
      }

      public void Visit(IObjectBase obj, IObjectVisitorContext context)
      {
         ValidationHelper.IsNotNull(obj, nameof(obj));
         ValidationHelper.IsNotNull(context, nameof(context));

         initialObjectVisited = obj;

         // The list is shared by the whole walk and checked with Contains, so an object reached
         // through two members is walked only the first time.
         IList<object> visitedObjects = new List<object>();

         try
         {
            VisitObject(obj, context, visitedObjects);
         }
         finally
         {
            // Cleared in finally, so it is reset even when a hook throws.
            initialObjectVisited = null;
         }
      }


      /// <summary>
      /// The base hooks only check their arguments; subclasses override the ones they need.
      /// </summary>
      protected virtual void OnVisitMemberStart(MemberInfo member)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
      }

      protected virtual void OnVisitMemberEnd(MemberInfo member)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
      }

      /// <summary>
      /// Returning false skips the member's value entirely, while the Start and End hooks are still
      /// raised.
      /// </summary>
      protected virtual bool OnVisitMember(MemberInfo member, object value)
      {
         ValidationHelper.IsNotNull(member, nameof(member));

         return true;
      }

      protected virtual void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(reference, nameof(reference));
      }

      protected virtual void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(collection, nameof(collection));
      }

      /// <summary>
      /// Returning false skips this element but not later ones; the index still advances.
      /// </summary>
      protected virtual bool OnVisitCollectionElement(MemberInfo member, IEnumerable collection, int index,
         object element)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(collection, nameof(collection));
         ContractReboot.Requires<ArgumentOutOfRangeException>(index >= 0, null);

         return true;
      }

      protected virtual void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(collection, nameof(collection));
      }

      protected virtual void OnVisitValue(MemberInfo member, object value)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(value, nameof(value));
      }

      protected virtual void OnVisitEnumValue(MemberInfo member, Enum value)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(value, nameof(value));
      }

      protected virtual void OnVisitBinaryValue(MemberInfo member, byte[] value)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(value, nameof(value));
      }

      protected virtual void OnVisitInnerObjectStart(MemberInfo member, object obj)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(obj, nameof(obj));
      }

      protected virtual void OnVisitInnerObjectEnd(MemberInfo member, object obj)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(obj, nameof(obj));
      }

      protected virtual void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(entity, nameof(entity));
      }

      protected virtual void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
      {
         ValidationHelper.IsNotNull(member, nameof(member));
         ValidationHelper.IsNotNull(entity, nameof(entity));
      }


      private static bool IsManagedType(Type valueType)
      {
         foreach (Type managedType in managedTypes)
            if (managedType.IsAssignableFrom(valueType))
               return true;

         return false;
      }

      /// <summary>
      /// The checks run in a fixed order and the first match wins; a null value raises no hook at
      /// all.
      /// </summary>
      private void Visit(MemberInfo member, object value, IObjectVisitorContext context,
         IList<object> visitedObjects)
      {
         if (value == null)
            return;

         Type valueType = value.GetType();

         // Primitive covers int, double, bool, char and the like; decimal is not primitive in
         // .NET, hence the separate test below.
         if (valueType.IsPrimitive)
         {
            OnVisitValue(member, value);
            return;
         }

         if (valueType == typeof(decimal))
         {
            OnVisitValue(member, value);
            return;
         }

         if (valueType.IsEnum)
         {
            OnVisitEnumValue(member, (Enum)value);
            return;
         }

         if (IsManagedType(valueType))
         {
            OnVisitValue(member, value);
            return;
         }

         if (TypeHelper.IsEntityReference(valueType))
         {
            IEntityReference reference = (IEntityReference)value;

            // A reference whose Id is null raises no hook, even if it is embedded.
            if (reference.Id != null)
               VisitEntityReference(member, reference, context, visitedObjects);

            return;
         }

         if (valueType == typeof(byte[]))
         {
            OnVisitBinaryValue(member, (byte[])value);
            return;
         }

         // Collections that are themselves IObjectBase are walked as objects through their
         // members, not element by element.
         if (TypeHelper.IsCollection(valueType)
             && !TypeHelper.IsObjectBase(valueType))
         {
            VisitCollection(member, (IEnumerable)value, context, visitedObjects);
            return;
         }

         OnVisitInnerObjectStart(member, value);
         VisitObject(value, context, visitedObjects);
         OnVisitInnerObjectEnd(member, value);
      }

      private void VisitObject(object obj, IObjectVisitorContext context, IList<object> visitedObjects)
      {
         // Contains uses Equals, so two distinct objects that compare equal are treated as the
         // same one.
         if (visitedObjects.Contains(obj))
            return;


         visitedObjects.Add(obj);


         foreach (MemberInfo memberInfo in ObjectHelper.GetMembers(obj.GetType(), context))
         {
            object value = ObjectHelper.GetValue(obj, memberInfo);
            // Pushed before the member hooks, so CurrentPath inside them ends with this member.
            memberPath.Push(new MemberElementPath(memberInfo));

            OnVisitMemberStart(memberInfo);

            // Skips a member whose value is its own owner, so no inner-object hooks are raised for
            // it.
            if (!ReferenceEquals(value, obj) && OnVisitMember(memberInfo, value))
               Visit(memberInfo, value, context, visitedObjects);

            OnVisitMemberEnd(memberInfo);

            memberPath.Pop();
         }
      }

      private void VisitCollection(MemberInfo member, IEnumerable collection, IObjectVisitorContext context,
         IList<object> visitedObjects)
      {
         OnVisitCollectionStart(member, collection);

         int valueIndex = 0;

         foreach (object element in collection)
         {
            // Elements are indexed by position in enumeration order, starting at 0; the path
            // records the collection type with that index.
            memberPath.Push(new IndexElementPath(collection.GetType(), valueIndex));

            // Each element goes through the same Visit with the collection's member, so nested
            // collections and objects recurse normally.
            if (OnVisitCollectionElement(member, collection, valueIndex, element))
               Visit(member, element, context, visitedObjects);

            memberPath.Pop();

            valueIndex++;
         }

         OnVisitCollectionEnd(member, collection);
      }

      private void VisitEntityReference(MemberInfo member, IEntityReference reference, IObjectVisitorContext context,
         IList<object> visitedObjects)
      {
         // Embedded references are walked into their Instance, which is cast to EntityBase for the
         // hooks; other references are only reported.
         if (reference.IsEmbedded)
         {
            OnVisitEmbeddedEntityStart(member, (EntityBase)reference.Instance);
            VisitObject(reference.Instance, context, visitedObjects);
            OnVisitEmbeddedEntityEnd(member, (EntityBase)reference.Instance);
            return;
         }

         if (reference.Id.HasValue)
            OnVisitEntityReference(member, reference);
      }
   }
}
