namespace FendaVia.Em2s.Data.Sql;

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

/// <summary>
/// Classe de comparaison entre un objet racine persisté en base et son équivalent avec états modifiés en mémoire.
/// </summary>
internal sealed class SqlObjectComparer
{
    #region Fields

    /// <summary>
    /// Commands for updates and for non-reference property inserts and deletes, executed between
    /// commandsBefore and commandsAfter.
    /// </summary>
    private readonly IList<ISqlObjectRepositoryPersistanceCommand> commands;
    /// <summary>
    /// Object inserts and entity-reference property deletes; executed first so rows exist before
    /// properties point at them and references are gone before their targets are deleted.
    /// </summary>
    private readonly IList<ISqlObjectRepositoryPersistanceCommand> commandsBefore;
    /// <summary>
    /// Entity-reference property inserts and object deletes; executed last so a self-referencing
    /// reference finds its object inserted, and an object is deleted only after its property rows.
    /// </summary>
    private readonly IList<ISqlObjectRepositoryPersistanceCommand> commandsAfter;
    private readonly ISqlObjectRepositoryProviderCommandBuilder commandBuilder;
    private readonly SqlObjectRow rootObject;
    private readonly SqlObjectRow existingRootObject;

    #endregion

    #region Constructors

    private SqlObjectComparer(SqlObjectRow rootObject, SqlObjectRow existingRootObject, ISqlObjectRepositoryProviderCommandBuilder commandBuilder)
    {
        // At least one side must exist: a null current root means the whole stored tree is
        // deleted, a null stored root means it is all inserted.
        ContractReboot.Requires<ArgumentException>(rootObject != null || existingRootObject != null, null);
        ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");

        this.rootObject = rootObject;
        this.existingRootObject = existingRootObject;
        this.commandBuilder = commandBuilder;
        this.commands = new List<ISqlObjectRepositoryPersistanceCommand>();
        this.commandsBefore = new List<ISqlObjectRepositoryPersistanceCommand>();
        this.commandsAfter = new List<ISqlObjectRepositoryPersistanceCommand>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Comparer un objet racine avec une objet racine en base puis génère la liste de commandes à appliquer pour obtenir le même état entre les objets.
    /// </summary>
    /// <param name="object">Objet racine de la session courante.</param>
    /// <param name="existingObject">Objet racine en base de données.</param>
    /// <param name="commandBuilder">Constructeur de commandes.</param>
    /// <returns>Liste de commandes</returns>
    public static ISqlObjectRepositoryPersistanceCommand[] GetDifferences(SqlObjectRow @object, SqlObjectRow existingObject, ISqlObjectRepositoryProviderCommandBuilder commandBuilder)
    {
        ContractReboot.Requires<ArgumentException>(@object != null || existingObject != null, null);
        ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");

        // On initialise le comparer et on lance la recherhce de différences
        SqlObjectComparer comparer = new SqlObjectComparer(@object, existingObject, commandBuilder);
        comparer.Visit(@object, existingObject);

        // The order is what keeps references valid: for example, deleting an object that
        // references itself yields [delete reference, delete other properties, delete object].
        return comparer.commandsBefore.Concat(comparer.commands).Concat(comparer.commandsAfter).ToArray();
    }

    /// <summary>
    /// Null current object means delete; null stored object means insert; both present means
    /// update, then the properties are compared either way.
    /// </summary>
    private void Visit(SqlObjectRow @object, SqlObjectRow existingObject)
    {
        // On détermine l'opération sur l'objet, en fonction de sa présence en base
        if (@object == null)
        {
            // L'objet n'existe plus en mémoire mais il est présent en base : on le supprime
            this.DeleteObject(existingObject);
            return;
        }

        // Si l'objet n'est pas présent en base, alors il faut l'insérer, sinon on le met à jour (mise à jour effectuée seulement si le type change)
        if (existingObject == null)
        {
            this.AddObject(@object);
        }
        else
        {
            // The in-memory object takes the stored Id so that every command built for it and its
            // properties targets the existing row.
            @object.Id = existingObject.Id;
            this.UpdateObject(@object, existingObject);
        }

        // Les propriétés de l'objet doivent également être comparées
        this.VisitProperties(@object, existingObject);
    }

    private void VisitProperties(SqlObjectRow @object, SqlObjectRow existingObject)
    {
        // S'il n'y a pas d'objet en base de données, alors il faut ajouter les valeurs
        if (existingObject == null)
        {
            foreach (SqlPropertyRow property in @object.Properties)
            {
                this.VisitPropertyValue(property, property.Value, null, null);
            }
            return;
        }

        foreach (SqlPropertyRow property in @object.Properties)
        {
            // Est-ce que la valeur est déjà présente en base de données ?
            SqlPropertyRow existingProperty = existingObject.Properties.Where(p => p.Name == property.Name).SingleOrDefault();
            if (existingProperty == null)
            {
                this.VisitPropertyValue(property, property.Value, null, null);
            }
            else
            {
                this.VisitPropertyValue(property, property.Value, existingProperty, existingProperty.Value);
            }
        }

        // Les propriétés présentes en base mais absentes en mémoire doivent être supprimées
        foreach (SqlPropertyRow storedProperty in existingObject.Properties)
        {
            if (!@object.Properties.Any(p => p.Name == storedProperty.Name))
            {
                this.DeletePropertyValue(storedProperty, storedProperty.Value);
            }
        }
    }

    private void VisitPropertyValue(SqlPropertyRow property, ISqlPropertyValue value, SqlPropertyRow existingProperty, ISqlPropertyValue existingValue)
    {
        // Les deux valeurs sont-elles nulles ?
        if (value == null && existingValue == null)
        {
            // Rien à faire...
            return;
        }

        // La valeur en base n'est plus nulle, mais elle est désormais nulle en mémoire
        if (value == null && existingValue != null)
        {
            this.DeletePropertyValue(existingProperty, existingValue);
            return;
        }

        // Si la valeur en base est nulle, alors il faut l'ajouter
        if (existingValue == null)
        {
            this.AddPropertyValue(property, value);
            return;
        }

        // Type de la propriété a-t-il changé ?
        Type existingValueType = existingValue.GetType();
        // A change of value type cannot be expressed as an update, so the old value is deleted and
        // the new one inserted.
        if (value.GetType() != existingValueType)
        {
            // La valeur du type initial doit être détruite pour être remplacée par une valeur du type courant
            this.DeletePropertyValue(existingProperty, existingValue);

            // Ajouter la nouvelle valeur
            this.AddPropertyValue(property, value);
            return;
        }

        // S'il s'agit d'une collection de valeurs, alors il faut analyser sa structure
        if (value is SqlPropertyCollectionValue)
        {
            this.VisitPropertyCollection(property, (SqlPropertyCollectionValue)value, existingProperty, (SqlPropertyCollectionValue)existingValue);
            return;
        }

        // S'il s'agit d'une valeur d'objet référencé, alors il faut analyser sa structure
        if (value is SqlPropertyInnerObjectValue)
        {
            SqlObjectRow rightObject = ((SqlPropertyInnerObjectValue)value).Object;
            SqlObjectRow leftObject = ((SqlPropertyInnerObjectValue)existingValue).Object;

            // An explicit Id that differs means the property now points at another object: the
            // relation is replaced instead of merging the two objects.
            if (rightObject.HasExplicitId && rightObject.Id != leftObject.Id)
            {
                // Nouvelle affectation, ne pas faire de récursion
                this.DeletePropertyValue(existingProperty, existingValue);
                this.AddPropertyValue(property, value);
                return;
            }
            else
            {
                // Same object but a different type: the inner object is recreated rather than
                // updated.
                if (rightObject.Type != leftObject.Type)
                {
                    // class change sur inner object, from the leftobject class, we destroy the object (but not the relation) and then we create a new inner object
                    this.DeletePropertyValue(existingProperty, existingValue);
                    this.AddPropertyValue(property, value);
                    return;
                }
                else
                {
                    // Same object and same type: recurse so that only the fields that changed
                    // produce commands.
                    this.Visit(rightObject, leftObject);
                    return;
                }
            }
        }

        // S'il s'agit d'une autre valeur de propriété, modifier la propriété actuelle
        this.UpdatePropertyValue(existingProperty, value, existingValue);
    }

    private void VisitPropertyCollection(SqlPropertyRow property, SqlPropertyCollectionValue collection, SqlPropertyRow existingProperty, SqlPropertyCollectionValue existingCollection)
    {
        // Il y a une valeur en base, vérifier si la valeur a changée
        if (existingCollection != null)
        {
            // Remplir l'Id de la collection sérialisée
            collection.Id = existingCollection.Id;

            // The count is checked as well as HashCode, so a length change is caught even when the
            // hash values are equal.
            if (collection.Values.Count != existingCollection.Values.Count || collection.HashCode != existingCollection.HashCode)
            {
                // La valeur a changée, modification à effectuer
                this.UpdatePropertyValue(existingProperty, collection, existingCollection);
            }
        }

        // Objets susceptibles d'être modifiés au sein de la collection
        for (int i = 0; i < collection.Values.Count; ++i)
        {
            if (existingCollection != null && i < existingCollection.Values.Count)
            {
                this.VisitPropertyValue(property, collection.Values[i], existingProperty, existingCollection.Values[i]);
            }
            else
            {
                this.VisitPropertyValue(property, collection.Values[i], null, null);
            }
        }

        // Objets susceptibles d'être supprimés de la collection
        if (existingCollection != null)
        {
            for (int i = collection.Values.Count; i < existingCollection.Values.Count; ++i)
            {
                this.DeletePropertyValue(existingProperty, existingCollection.Values[i]);
            }
        }
    }

    private void AddObject(SqlObjectRow @object)
    {
        // Création d'un nouvel objet
        this.commandsBefore.Add(this.commandBuilder.BuildInsertObjectCommand(@object));
    }

    private void AddPropertyValue(SqlPropertyRow property, ISqlPropertyValue value)
    {
        if (value is SqlPropertyInnerObjectValue)
        {
            // Création d'une object.
            SqlPropertyInnerObjectValue innerObjectValue = (SqlPropertyInnerObjectValue)value;

            // Si on est dans par update, impossible de savoir si on ajoute l'objet ou pas. Cependant en base de données, le merge le vérifiera 
            // L'avantage de vérifier ici est que si l'objet a changé, on le met à jour.
            SqlObjectRow existingObject = existingRootObject?.InnerObjects.SingleOrDefault(innerObject => innerObject.Id == innerObjectValue.Object.Id);

            this.Visit(innerObjectValue.Object, existingObject);
        }

        // Ajout de la propriété
        ISqlObjectRepositoryPersistanceCommand command = this.commandBuilder.BuildInsertPropertyCommand(property, value);

        // Attention, il faut que l'EntityReference soit ajoutée après l'objet, si cas d'EntityReference auto référencée
        if (value is SqlPropertyEntityReferenceValue)
        {
            this.commandsAfter.Add(command);
        }
        else
        {
            this.commands.Add(command);
        }

        // Si la propriété est une collection, il faut visiter cette collection
        if (value is SqlPropertyCollectionValue)
        {
            // The collection row is inserted first, then each of its items is inserted as if
            // nothing were stored.
            this.VisitPropertyCollection(property, (SqlPropertyCollectionValue)value, null, null);
        }
    }

    private void UpdateObject(SqlObjectRow @object, SqlObjectRow existingObject)
    {
        // Si les type des objets changent, il faut les mettre à jour
        if (@object.Type != existingObject.Type)
        {
            this.commands.Add(this.commandBuilder.BuildUpdateObjectCommand(existingObject, @object));
        }
    }

    private void UpdatePropertyValue(SqlPropertyRow property, ISqlPropertyValue value, ISqlPropertyValue existingValue)
    {
        // if it's not a conflict, we send the modified properties
        if (existingValue.Conflicted != true && SqlPropertyValue.Compare(value, existingValue))
        {
            return;
        }

        this.commands.Add(this.commandBuilder.BuildUpdatePropertyCommand(property, existingValue, value));
    }

    private void DeleteObject(SqlObjectRow @object)
    {
        // Delete all property values of the object
        foreach (SqlPropertyRow property in @object.Properties)
        {
            this.DeletePropertyValue(property, property.Value);
        }

        // Delete the object itself
        this.commandsAfter.Add(this.commandBuilder.BuildDeleteObjectCommand(@object));
    }

    private void DeletePropertyValue(SqlPropertyRow property, ISqlPropertyValue value)
    {
        // Si la valeur n'existe pas, rien à faire
        if (value == null)
        {
            return;
        }

        // Suppression de la propriété
        ISqlObjectRepositoryPersistanceCommand command = this.commandBuilder.BuildDeletePropertyCommand(property, value);

        // Attention, il faut que l'EntityReference soit délétée avant l'objet, si cas d'EntityReference auto référencée
        if (value is SqlPropertyEntityReferenceValue)
        {
            this.commandsBefore.Add(command);
        }
        else
        {
            this.commands.Add(command);
        }

        // Si la propriété est un objet, il faut supprimer cet objet
        if (value is SqlPropertyInnerObjectValue)
        {
            SqlObjectRow innerObject = ((SqlPropertyInnerObjectValue)value).Object;

            // Si l'objet n'est pas dans la propriété courante, il faut le supprimer
            if (rootObject == null || rootObject.InnerObjects.Any(obj => obj.Id == innerObject.Id) == false)
            {
                this.DeleteObject(innerObject);
            }
        }
        else if (value is SqlPropertyCollectionValue)
        {
            // Si la propriété est une collection, suppression des objets de cette collection
            foreach (ISqlPropertyValue collectionValue in ((SqlPropertyCollectionValue)value).Values)
            {
                // Deletion recurses through each item so that nested inner objects and references
                // are removed too.
                this.DeletePropertyValue(property, collectionValue);
            }
        }
    }

    #endregion
}
