/*
 * Exposes the configuration section registered under SectionName. It is loaded once through
 * double-checked locking into a static field that all callers share, and GlobalEntitiesSettings is
 * read from its child element.
 */
using System.Collections.Concurrent;
using System.Configuration;

namespace FendaVia.Em2s {
    public sealed class Em2sSection : ConfigurationSection {
        public const string SectionName = "fendaVia.em2s";
        public const string GlobalEntitiesSettingsElementName = "globalEntitiesSettings";

        private static readonly object currentLock = new object();

        private static Em2sSection current;

        public Em2sSection() {
        }

        public static Em2sSection Current {
            get {
                // The unlocked check avoids the lock after the first load. The second check inside
                // the lock stops two threads that both saw null from loading twice. If GetSection
                // yields null, the field stays null and the next read tries again.
                if (current == null) {
                    lock (currentLock) {
                        if (current == null) {
                            current = ConfigurationSettingsHelper.GetSection<Em2sSection>(SectionName);
                        }
                    }
                }
                return current;
            }
        }

        [ConfigurationProperty(GlobalEntitiesSettingsElementName)]
        public GlobalEntitiesSettings GlobalEntitiesSettings {
            get {
                return (GlobalEntitiesSettings) this[GlobalEntitiesSettingsElementName];
            }
        }
    }
}
