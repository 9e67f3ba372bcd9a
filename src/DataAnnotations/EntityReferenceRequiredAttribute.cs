/*
 * Marks a member as required and treats an entity reference as present only when its id has a
 * value; the error text comes from a resource.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class EntityReferenceRequiredAttribute : RequiredAttribute
    {
        public EntityReferenceRequiredAttribute()
        {
            this.ErrorMessageResourceType = typeof(DataAnnotationsResources);
            this.ErrorMessageResourceName = "EntityReferenceRequiredAttribute";
        }

        public override bool IsValid(object value)
        {
           // Values that are not entity references, null included, fall back to the base required
           // check, which rejects null.
           var valueReference = value as IEntityReference;
           if (valueReference == null)
               return base.IsValid(value);

           if (!valueReference.Id.HasValue)
               return false;

           return true;
        }
    }
}
