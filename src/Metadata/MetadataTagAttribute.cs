/*
 * A repeatable free-form tag; MemberMetadata collects the tags found on members into their Tags
 * list.
 */
namespace FendaVia.Em2s.Metadata;

using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, AllowMultiple = true)]
public class MetadataTagAttribute : Attribute
{
    public MetadataTagAttribute(string tag)
    {
        this.Tag = tag;
    }

    public string Tag { get; }
}
