/*
 * Serializable snapshots of task instances. TaskInstanceLogEntry holds one non-blank message.
 * TaskInstanceState captures an instance's id, start time, log, progress and status once, at
 * construction, so later changes to the instance are not reflected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0", Name = "logEntry")]
    public sealed class TaskInstanceLogEntry
    {
        [DataMember(Name = "message")]
        private readonly string message;

        internal TaskInstanceLogEntry(string message)
        {
            // Null or whitespace messages are rejected.
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            this.message = message;
        }

        public string Message { get { return message; } }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0", Name = "taskInstanceState")]
    public sealed class TaskInstanceState
    {
        [DataMember(Name = "id")]
        private readonly int id;

        [DataMember(Name = "startTime")]
        private readonly DateTime startTime;

        [DataMember(Name = "progressionValue")]
        private readonly decimal progressionValue;

        [DataMember(Name = "log")]
        private readonly IList<TaskInstanceLogEntry> logEntries;

        [DataMember(Name = "status")]
        private readonly TaskInstanceStatus status;

        /// <summary>
        /// This field is not a data member. It is built on the first read of Log, which also covers
        /// deserialized objects, where it starts out null.
        /// </summary>
        private ReadOnlyCollection<TaskInstanceLogEntry> logEntriesCollection;

        public TaskInstanceState(ITaskInstance instance)
        {
            ValidationHelper.IsNotNull(instance, nameof(instance));

            id = instance.Id;
            // Stored as UTC whatever kind the instance reported; values that are already UTC stay
            // unchanged.
            startTime = instance.StartTime.ToUniversalTime();
            // ToList makes a separate list from the instance's log snapshot.
            logEntries = instance.Log.ToList();
            progressionValue = instance.ProgressionValue;
            status = instance.Status;
        }

        public int Id { get { return id; } }

        public DateTime StartTime { get { return startTime; } }

        public ReadOnlyCollection<TaskInstanceLogEntry> Log
        {
            get
            {
                if (logEntriesCollection == null)
                {
                    // ReadOnlyCollection wraps the list without copying it, and every later read
                    // returns this same wrapper.
                    logEntriesCollection = new ReadOnlyCollection<TaskInstanceLogEntry>(logEntries);
                }

                return logEntriesCollection;
            }
        }

        public decimal ProgressionValue { get { return progressionValue; } }

        public TaskInstanceStatus Status { get { return status; } }
    }
}
