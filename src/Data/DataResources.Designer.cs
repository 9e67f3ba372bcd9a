namespace FendaVia.Em2s.Data {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DataResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DataResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Em2s.Data.DataResources", typeof(DataResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ApplyValues ne peut être appliqué sur un objet supprimé..
        /// </summary>
        internal static string ApplyValuesOfDeletedObject {
            get {
                return ResourceManager.GetString("ApplyValuesOfDeletedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ApplyValues ne peut être appliqué sur un objet non existant..
        /// </summary>
        internal static string ApplyValuesOfNonExistingObject {
            get {
                return ResourceManager.GetString("ApplyValuesOfNonExistingObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;objet {0} est déjà supprimé du context..
        /// </summary>
        internal static string ObjectAlreadyDeleted {
            get {
                return ResourceManager.GetString("ObjectAlreadyDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;objet {0} existe déjà..
        /// </summary>
        internal static string ObjectAlreadyExists {
            get {
                return ResourceManager.GetString("ObjectAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;objet {0} existe déjà pour la contrainte d&apos;unicité {1}..
        /// </summary>
        internal static string ObjectAlreadyExistsWithUniqueConstraint {
            get {
                return ResourceManager.GetString("ObjectAlreadyExistsWithUniqueConstraint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;objet {0} est déjà suivi..
        /// </summary>
        internal static string ObjectAlreadyTracked {
            get {
                return ResourceManager.GetString("ObjectAlreadyTracked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un objet avec la même clé {0} est déjà suivi dans le contexte..
        /// </summary>
        internal static string ObjectSameIdAlreadyTracked {
            get {
                return ResourceManager.GetString("ObjectSameIdAlreadyTracked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CriteriaFilterType doit être spécifié lorsque le critère contient des critères de propriété..
        /// </summary>
        internal static string ObjectTypeNotSpecifiedWithPropertiesCriteria {
            get {
                return ResourceManager.GetString("ObjectTypeNotSpecifiedWithPropertiesCriteria", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;opérateur {0} n&apos;est pas supporté..
        /// </summary>
        internal static string OperatorNotSupported {
            get {
                return ResourceManager.GetString("OperatorNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La propriété {0} n&apos;existe pas sur l&apos;objet {1}..
        /// </summary>
        internal static string PropertyDoesNotExists {
            get {
                return ResourceManager.GetString("PropertyDoesNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La propriété {0} n&apos;est pas persistable..
        /// </summary>
        internal static string PropertyIsNotPersistable {
            get {
                return ResourceManager.GetString("PropertyIsNotPersistable", resourceCulture);
            }
        }
    }
}
