/*
 * Holds reflection-derived metadata for one property, field or enum field of a model type: its
 * name, data member name, display name, registered member type, entity-reference flag and tags.
 * Create picks the concrete subclass. Constructing a member registers its type with the model,
 * which may in turn create and initialize further type metadata. Client metadata is built lazily
 * on first access, or supplied by ApplyClientMetadata, which also replaces the display name.
 */
namespace FendaVia.Em2s.Metadata;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

public abstract class MemberMetadata
{
    private readonly string name;
    private readonly TypeMetadataBase type;
    private readonly bool isEntityReference;
    private string dataMemberName;
    private LocalizableString displayName;
    private ClientMemberMetadata clientMetadata;
    /// <summary>
    /// A separate flag is needed because null is a valid cached result: members without a data
    /// member name get no client metadata, and the getter must not retry on every call.
    /// </summary>
    private bool clientMetadataInitialized;

    internal MemberMetadata(ModelMetadata model, MemberInfo member, Type clrType)
    {
        ValidationHelper.IsNotNull(model, nameof(model));
        ValidationHelper.IsNotNull(member, nameof(member));
        ValidationHelper.IsNotNull(clrType, nameof(clrType));

        this.name = member.Name;
        this.dataMemberName = MetadataHelper.GetDataMemberName(member);
        this.displayName = AttributeHelper.GetDisplayName(member);
        // Goes through the model's automatic registration, so an already known type is reused
        // rather than created twice.
        this.type = model.Register(clrType);
        this.isEntityReference = typeof(IEntityReference).IsAssignableFrom(member.GetMemberType());
        this.Tags = GetMemberTags(member);
    }

    public string Name => this.name;

    public LocalizableString DisplayName => this.displayName;

    public string DataMemberName => this.dataMemberName;

    public bool IsEntityReference => this.isEntityReference;

    public TypeMetadataBase Type => this.type;

    public ReadOnlyCollection<string> Tags { get; }

    internal ClientMemberMetadata ClientMetadata
    {
        get
        {
            if (!this.clientMetadataInitialized)
            {
                if (this.DataMemberName != null)
                {
                    this.clientMetadata = new ClientMemberMetadata(this);
                }
                this.clientMetadataInitialized = true;
            }

            return this.clientMetadata;
        }
    }

    public abstract object GetValue(object obj);

    public abstract void SetValue(object obj, object value);

    public override string ToString()
    {
        return this.Name;
    }

    internal static MemberMetadata Create(ModelMetadata model, MemberInfo member)
    {
        ValidationHelper.IsNotNull(model, nameof(model));
        ValidationHelper.IsNotNull(member, nameof(member));

        if (member is PropertyInfo property)
        {
            return new PropertyMetadata(model, property);
        }
        // Anything that is not a property is cast to FieldInfo. A field reflected from an enum
        // becomes enum field metadata, and any other field becomes plain field metadata.
        if (member.ReflectedType.IsEnum)
        {
            return new EnumFieldMetadata(model, (FieldInfo)member);
        }

        return new FieldMetadata(model, (FieldInfo)member);
    }

    internal static ReadOnlyCollection<string> GetMemberTags(MemberInfo member)
    {
        var tags = new List<string>() ;
        var metadataTags = member.GetCustomAttributes<MetadataTagAttribute>();
        foreach (var metadataTag in metadataTags)
        {
            tags.Add(metadataTag.Tag);
        }

        // The required tag is appended after all MetadataTag values. For example,
        // [MetadataTag("a")] plus [Required] gives "a", then "em2s.required".
        var requiredAttribute = member.GetCustomAttribute<RequiredAttribute>();
        if (requiredAttribute != null)
        {
            tags.Add("em2s.required");
        }

        return new ReadOnlyCollection<string>(tags);
    }

    internal virtual void ApplyClientMetadata(ClientMemberMetadata clientPropertyMetadata)
    {
        ValidationHelper.IsNotNull(clientPropertyMetadata, nameof(clientPropertyMetadata));

        // Client metadata takes precedence: its display name replaces the attribute-derived one,
        // and the lazy getter returns this instance from now on.
        this.displayName = clientPropertyMetadata.DisplayName;
        this.clientMetadata = clientPropertyMetadata;
        this.clientMetadataInitialized = true;
    }
}
