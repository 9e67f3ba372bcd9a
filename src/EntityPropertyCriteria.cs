using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

/// <summary>
/// Representa um critério de pesquisa aplicável a uma propriedade de uma entidade.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
public sealed class EntityPropertyCriteria
{
    /// <summary>
    /// O nome da propriedade.
    /// </summary>
    [DataMember(Name = "Name")]
    private string name;

    /// <summary>
    /// O operador utilizado para a avaliação do critério.
    /// </summary>
    [DataMember(Name = "Operator", IsRequired = false, EmitDefaultValue = false)]
    private EntityPropertyOperatorCriteria op;

    /// <summary>
    /// Cria uma nova instância do tipo <see cref="EntityPropertyCriteria"/>.
    /// </summary>
    /// <param name="name">O nome da propriedade.</param>
    public EntityPropertyCriteria(string name)
        : this(name, null)
    {
    }

    /// <summary>
    /// Cria uma nova instância do tipo <see cref="EntityPropertyCriteria"/>.
    /// </summary>
    /// <param name="name">O nome da propriedade.</param>
    /// <param name="value">O valor da propriedade.</param>
    public EntityPropertyCriteria(string name, object value)
        : this(name, EntityPropertyOperatorCriteria.Equal, value)
    {
    }

    /// <summary>
    /// Cria uma nova instância do tipo <see cref="EntityPropertyCriteria"/>.
    /// </summary>
    /// <param name="name">O nome da propriedade.</param>
    /// <param name="op">O operador utilizado para a avaliação do critério.</param>
    /// <param name="value">O valor da propriedade.</param>
    public EntityPropertyCriteria(string name, EntityPropertyOperatorCriteria op, object value)
    {
        // The name is required; the operator is not checked here, whereas the Operator setter
        // checks it with IsDefined.
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        // Assigning the field bypasses the IsDefined check in the Operator setter.
        this.op = op;
        this.name = name;
        Value = value;
    }

    /// <summary>
    /// Obtém o nome da propriedade.
    /// </summary>
    /// <value>O nome da propriedade.</value>
    public string Name => name;

    /// <summary>
    /// Obtém ou define o operador utilizado para a avaliação do critério.
    /// </summary>
    /// <value>O operador utilizado para a avaliação do critério.</value>
    public EntityPropertyOperatorCriteria Operator
    {
        get => op;
        set
        {
            ValidationHelper.IsDefined(value, nameof(value));
            op = value;
        }
    }

    /// <summary>
    /// Obtém ou define o valor da propriedade.
    /// </summary>
    [DataMember]
    public object Value
    {
        get;
        set;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="EntityPropertyCriteria"/> object.
    /// </returns>
    public override string ToString()
    {
        // Every operator except Contains is shown as "=", so this text does not tell the other
        // operators apart.
        if (Operator == EntityPropertyOperatorCriteria.Contains)
        {
            return StringHelper.FormatCurrentCulture("{0} CONTAINS {1}", Name, StringHelper.ToString(Value));
        }

        return StringHelper.FormatCurrentCulture("{0} = {1}", Name, StringHelper.ToString(Value));
    }
}
