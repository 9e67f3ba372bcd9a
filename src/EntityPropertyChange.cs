using System.Collections;
using System.Runtime.Serialization;
using System.Text;

using NetTopologySuite.Geometries;

using FendaVia.Em2s.Geography;

namespace FendaVia.Em2s;

/// <summary>
/// Representa uma alteração a uma propriedade de uma entidade.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
public sealed class EntityPropertyChange
{
    /// <summary>
    /// Shared writer and reader for the text geometry form; they are static, so every instance uses
    /// the same provider.
    /// </summary>
    private static readonly ITextGeometryWriter wktWriter = TextGeometryServiceProvider.Instance.CreateWriter();
    private static readonly ITextGeometryReader wktReader = TextGeometryServiceProvider.Instance.CreateReader();

    /// <summary>
    /// Serialized version of the original memberPath field
    /// </summary>
    [DataMember(Name = "MemberPath")]
    private readonly MemberPath memberPath;

    /// <summary>
    /// Old entity property value
    /// </summary>
    private object oldValue;

    /// <summary>
    /// New entity property value
    /// </summary>
    private object newValue;

    /// <summary>
    /// Serialized version of the old value
    /// ISSUE: This is needed because geometry values cannot be WCF serialized by default
    ///        a DataContractSurrogate could be implemented but the msg passed between nodes would not be standard according to W3C vide https://docs.microsoft.com/en-us/dotnet/framework/wcf/samples/datacontractsurrogate
    /// </summary>
    [DataMember(Name = "OldValue")]
    private object oldValueSerialized;

    /// <summary>
    /// Serialized version of the new value
    /// ISSUE: This is needed because geometry values cannot be WCF serialized by default
    ///        a DataContractSurrogate could be implemented but the msg passed between nodes would not be standard according to W3C vide https://docs.microsoft.com/en-us/dotnet/framework/wcf/samples/datacontractsurrogate
    /// </summary>
    [DataMember(Name = "NewValue")]
    private object newValueSerialized;

    /// <summary>
    /// Cria uma nova instância do tipo <see cref="EntityPropertyChange"/>.
    /// </summary>
    /// <param name="difference">Diferenças</param>
    internal EntityPropertyChange(ObjectComparerDifference difference)
    {
        ValidationHelper.IsNotNull(difference, nameof(difference));
        // The member path also drives serialization: its ReturnType decides whether the values are
        // written as geometry text or passed through unchanged.
        memberPath = difference.MemberPath;
        oldValue = difference.Value1;
        newValue = difference.Value2;
    }

    /// <summary>
    /// Obtém o caminho da propriedade na forma de um <see cref="MemberPath"/>.
    /// </summary>
    public MemberPath MemberPath => memberPath;

    /// <summary>
    /// Obtém ou define o valor da propriedade antes da alteração.
    /// </summary>
    /// <value>O valor da propriedade antes da alteração.</value>
    public object OldValue 
    {
        get => oldValue;
        set => oldValue = value;
    }

    /// <summary>
    /// Obtém ou define o valor da propriedade depois da alteração.
    /// </summary>
    /// <value>O valor da propriedade depois da alteração.</value>
    public object NewValue
    {
        get => newValue;
        set => newValue = value;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="EntityPropertyChange"/> object.
    /// </returns>
    public override string ToString()
    {
        // String values are quoted by the private ToString, so "a" and the text null can be told
        // apart from a null value.
        if (memberPath.ReturnType == typeof(string))
        {
            return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", memberPath, ToString(oldValue), ToString(newValue));
        }

        // Collections are compared item by item by position; the side that runs out first shows as
        // blank. For example, old [1,2,3] and new [1,9] give "[0] 1 => 1", "[1] 2 => 9", "[2] 3 =>
        // ".
        if (typeof(IEnumerable).IsAssignableFrom(memberPath.ReturnType))
        {
            var counter = 0;
            var sb = new StringBuilder(memberPath?.ToString() + ":");
            sb.AppendLine();

            var oldItems = (IEnumerable)this.oldValue;
            var newItems = (IEnumerable)this.newValue;
            if (oldItems != null && newItems != null)
            {
                var oldEnumerator = oldItems.GetEnumerator();
                var newEnumerator = newItems.GetEnumerator();
                while (oldEnumerator.MoveNext())
                {
                    if (newEnumerator.MoveNext())
                    {
                        sb.AppendLine("[{0}] {1} => {2}", counter, ToString(oldEnumerator.Current), ToString(newEnumerator.Current));
                        counter++;
                    }
                    else
                    {
                        sb.AppendLine("[{0}] {1} => ", counter, ToString(oldEnumerator.Current));
                        counter++;
                    }
                }

                // This drains the items left over when the new sequence is longer than the old
                // one; they print with an empty old side.
                while (newEnumerator.MoveNext())
                {
                    sb.AppendLine("[{0}] => {1}", counter, ToString(newEnumerator.Current));
                    counter++;
                }
            }
            else if (oldItems != null)
            {
                var oldEnumerator = oldItems.GetEnumerator();
                while (oldEnumerator.MoveNext())
                {
                    sb.AppendLine("[{0}] {1} => ", counter, ToString(oldEnumerator.Current));
                    counter++;
                }
            }
            else if (newItems != null)
            {
                var newEnumerator = newItems.GetEnumerator();
                while (newEnumerator.MoveNext())
                {
                    sb.AppendLine("[{0}] => {1}", counter, ToString(newEnumerator.Current));
                    counter++;
                }
            }
            else
            {
                // Only when both sides are null does the result come back on one line, without the
                // trailing line break the list forms have.
                return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", memberPath, "null", "null");
            }

            return sb.ToString();
        }

        if (typeof(IEntityReference).IsAssignableFrom(memberPath.ReturnType))
        {
            // The comparer gives a reference's Id, or the reference itself when the other side has none.
            var oldEntityReferenceId = oldValue is IEntityReference oldEntityReference ? oldEntityReference.Id : (Guid?)oldValue;
            var newEntityReferenceId = newValue is IEntityReference newEntityReference ? newEntityReference.Id : (Guid?)newValue;
            // References print by Id only, so two changes between different instances that share
            // an Id look the same.
            if (oldValue != null && newValue != null)
            {
                return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", memberPath, StringHelper.ToString(oldEntityReferenceId), StringHelper.ToString(newEntityReferenceId));
            }
            else if (newValue != null)
            {
                return StringHelper.FormatCurrentCulture("{0}: null => {1}", memberPath, StringHelper.ToString(newEntityReferenceId));
            }
            else if (oldValue != null)
            {
                return StringHelper.FormatCurrentCulture("{0}: {1} => null", memberPath, StringHelper.ToString(oldEntityReferenceId));
            }
            else
            {
                return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", memberPath, "null", "null");
            }
        }

        return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", memberPath, StringHelper.ToString(oldValue), StringHelper.ToString(newValue));
    }

    private static string ToString(object value)
    {
        if (value != null)
        {
            if (value is string)
            {
                return '"' + value?.ToString() + '"';
            }
            else
            {
                return value.ToString();
            }
        }
        else
        {
            return "null";
        }
    }
        
    /// <summary>
    /// Executes during serialization process.
    /// </summary>
    /// <param name="context">The context.</param>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        // Geometry is not written as-is; it travels as text from the writer, and the reader turns
        // it back into geometry in OnDeserialized. A null value is never written, so it leaves the
        // serialized field as it was.
        if (typeof(Geometry).IsAssignableFrom(memberPath.ReturnType))
        {
            if (newValue != null)
            {
                newValueSerialized = wktWriter.Write((Geometry)newValue);
            }

            if (oldValue != null)
            {
                oldValueSerialized = wktWriter.Write((Geometry)oldValue);
            }
        }
        else
        {
            newValueSerialized = newValue;
            oldValueSerialized = oldValue;
        }
    }
               
    /// <summary>
    /// Executes during serialization process.
    /// </summary>
    /// <param name="context">The context.</param>
    [OnSerialized]
    private void OnSerialized(StreamingContext context)
    {
        // The serialized copies exist only while the serializer runs; clearing them afterwards
        // keeps two copies of each value from being held.
        newValueSerialized = null;
        oldValueSerialized = null;
    }

    /// <summary>
    /// Executed during the deserialization process.
    /// </summary>
    /// <param name="context">The context.</param>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // The ReturnType from the deserialized member path decides how to read the values, so
        // MemberPath must be read before this callback runs.
        if (typeof(Geometry).IsAssignableFrom(memberPath.ReturnType))
        {
            if (newValueSerialized != null)
            {
                newValue = wktReader.Read((string)newValueSerialized);
            }

            if (oldValueSerialized != null)
            {
                oldValue = wktReader.Read((string)oldValueSerialized);
            }
        }
        else
        {
            newValue = newValueSerialized;
            oldValue = oldValueSerialized;
        }

        // After this point only oldValue and newValue hold data.
        newValueSerialized = null;
        oldValueSerialized = null;
    }
}
