/*
 * Describes an entity to create: its type and, depending on the constructor used, a parent id and
 * a name.
 */
namespace FendaVia.Em2s.Configuration
{
    public class CreateEntityObjectCriteria
    {
		public CreateEntityObjectCriteria(Type entityType)
		{
            this.EntityType = entityType;
		}

		public CreateEntityObjectCriteria(Type entityType, Guid? parentId)
			: this(entityType)
		{
			this.ParentId = parentId;
		}

		public CreateEntityObjectCriteria(Type entityType, Guid? parentId, string entityName)
			: this(entityType, parentId)
		{
			// Only this overload sets EntityName, and it checks the name against null or white
			// space first; the other two leave EntityName null, and the first also leaves ParentId
			// null.
			ValidationHelper.IsNotNullOrWhiteSpace(entityName, nameof(entityName));

			this.EntityName = entityName;

		}

        public Type EntityType { get; }

        public Guid? ParentId { get; }

		public string EntityName { get; }
    }
}
