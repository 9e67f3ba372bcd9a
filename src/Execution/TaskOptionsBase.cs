/*
 * Base options for a task, read when a TaskInstance runs: culture, UI culture and principal
 * captured from the creating thread, plus priority, callbacks and metadata. Freeze locks the
 * principal and both cultures, whose setters call CanBeEditable and throw once the options are
 * frozen; priority, callbacks and metadata stay settable. The extension class adds metadata
 * entries keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;

namespace FendaVia.Em2s.Execution
{
    public abstract class TaskOptionsBase
    {
        private Dictionary<string, TaskMetaDataAttribute> metadataAttributes = new Dictionary<string, TaskMetaDataAttribute>();
        private IPrincipal principalContext;
        private CultureInfo culture;
        private CultureInfo uiCulture;
        private bool isFrozen;
        private TaskPriority priority;
        private Action<ITaskInstance> onCompletedAction;
        private Action<ITaskInstance> onCreatedAction;
        private Action<ITaskInstance> onReportAction;
        private Guid uniqueId;

        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from this class.
        /// </summary>
        internal TaskOptionsBase()
        {
            uniqueId = default(Guid);
            // Defaults come from the thread that creates the options, not from the thread that
            // later runs the task.
            principalContext = Thread.CurrentPrincipal;
            culture = Thread.CurrentThread.CurrentCulture;
            uiCulture = Thread.CurrentThread.CurrentUICulture;
            priority = TaskPriority.Normal;
        }

        public Action<ITaskInstance> OnCompletedAction { get => onCompletedAction; set => onCompletedAction = value; }

        public Action<ITaskInstance> OnReportAction { get => onReportAction; set => onReportAction = value; }

        public Action<ITaskInstance> OnCreatedAction { get => onCreatedAction; set => onCreatedAction = value; }

        public Dictionary<string, TaskMetaDataAttribute> MetadataAttributes
        {
            get { return metadataAttributes; }
            set { metadataAttributes = value; }
        }

        public IPrincipal PrincipalContext
        {
            get { return principalContext; }
            set
            {
                CanBeEditable();
                principalContext = value;
            }
        }

        public CultureInfo Culture
        {
            get { return culture; }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                CanBeEditable();
                culture = value;
            }
        }

        public CultureInfo UICulture
        {
            get { return uiCulture; }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                CanBeEditable();
                uiCulture = value;
            }
        }

        public TaskPriority Priority
        {
            get { return priority; }
            set
            {
                // Only values defined in TaskPriority are accepted; TaskInstance casts this value
                // to a thread priority.
                ValidationHelper.IsDefined(value, nameof(value));
                priority = value;
            }
        }

        protected internal virtual Guid UniqueId
        {
            get
            {
                return uniqueId;
            }
            protected set
            {
                uniqueId = value;
            }
        }

        internal abstract bool AllowConcurrentExecutionInternal { get; }

        internal void Freeze()
        {
            isFrozen = true;
        }

        /// <summary>
        /// Throws InvalidOperationException once Freeze has run; there is no way to make the
        /// options editable again.
        /// </summary>
        internal void CanBeEditable()
        {
            if (isFrozen)
            {
                throw new InvalidOperationException(SchedulerResources.UnableChangeFrozenTaskOptions);
            }
        }
    }

    public static class TaskOptionsBaseExtensions
    {
        public static void AddMetadataAttribute(this TaskOptionsBase taskOptions, string key, LocalizableString label, object value)
        {   
           // Dictionary.Add throws ArgumentException when the key already exists and
           // ArgumentNullException for a null key.
           taskOptions.MetadataAttributes.Add(key, new TaskMetaDataAttribute(label, value));
        }

        public static void AddMetadataAttribute(this TaskOptionsBase taskOptions, string key, object value)
        {
            // The key doubles as the label text; for example, the key "Owner" yields a label built
            // from "Owner".
            taskOptions.MetadataAttributes.Add(key, new TaskMetaDataAttribute(LocalizableString.FromString(key), value));
        }
    }
}
