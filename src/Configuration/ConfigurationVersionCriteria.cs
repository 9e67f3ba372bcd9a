/*
 * Criteria that select a configuration version by an optional id. Because DataMember sits on the
 * property, the setter's id check also runs during deserialization.
 */
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    [DataContract(Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
    public sealed class ConfigurationVersionCriteria
    {
        int? versionId;

        [DataMember]
        public int? VersionId {
            get { return this.versionId; }
            set
            {
                ValidationHelper.IsValidId(value, nameof(value));
                this.versionId = value;
            }
        }
    }
}
