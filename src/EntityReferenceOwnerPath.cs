using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

/// <summary>
/// Representa o path das entidades que possuem a entidade referenciada.
/// </summary>
[DataContract(Name = "EntityReferenceOwnerPath", Namespace = Em2sConstants.Em2sXmlNamespace)]
public sealed class EntityReferenceOwnerPath
{
    /// <summary>
    /// The elements of the path
    /// </summary>
    [DataMember(Name = "Elements")]
    private readonly List<string> elements;

    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="EntityReferenceOwnerPath"/>.
    /// </summary>
    /// <param name="elements">Os itens constituintes do path.</param>
    public EntityReferenceOwnerPath(IReadOnlyList<string> elements)
    {
        ValidationHelper.AllItemsAreNotNull(elements, nameof(elements));
        // The input is copied, so later changes to the caller's list do not change the path.
        this.elements = elements.ToList();
    }

    /// <summary>
    /// Gets the number of items contained in the path.
    /// </summary>
    public int Count => elements.Count;

    /// <summary>
    /// Gets the element at the specified index.
    /// </summary>
    /// <param name="index">
    /// The zero-based index of the element to get.
    /// </param>
    public string this[int index] => elements[index];

    /// <summary>
    /// Returns an enumerable object.
    /// </summary>
    /// <returns>An enumerable object.</returns>
    public IEnumerable<string> AsEnumerable() =>
        elements;

    /// <summary>
    /// Returns an enumerator that iterates through the elements.
    /// </summary>
    /// <returns>An System.Collections.Generic.IEnumerator<T> that can be used to iterate through the path elements.</returns>
    public IEnumerator<string> GetEnumerator() =>
        elements.GetEnumerator();

    /// <summary>
    /// Returns a string that represents the current path.
    /// </summary>
    /// <returns>A string that represents the current path.</returns>
    public override string ToString() =>
        string.Join("/", elements);
}
