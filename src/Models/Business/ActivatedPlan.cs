/*
 * Holds one activated plan as Newtonsoft.Json reads it, with each property bound to the JSON key
 * named in its attribute. It nests the Plan record and the Client. It also nests the User records
 * for activation, cancellation and completion, each paired with a nullable date. The int and long
 * counters break the plan's tasks down by state, and the repetition fields describe how it recurs.
 */
using Newtonsoft.Json;
using zenvevan.Models.Users;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    public class ActivatedPlan
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("type")]
        public PlanType? Type { get; set; }
        [JsonProperty("plan")]
        public Plan Plan { get; set; }
        [JsonProperty("client")]
        public Client Client { get; set; }
        [JsonProperty("status")]
        public PlanStatus Status { get; set; }
        [JsonProperty("activatedBy")]
        public User ActivatedBy { get; set; }
        [JsonProperty("activationDate")]
        public DateTime? ActivationDate { get; set; }
        [JsonProperty("cancelledBy")]
        public User CancelledBy { get; set; }
        [JsonProperty("cancellationDate")]
        public DateTime? CancellationDate { get; set; }
        [JsonProperty("completedBy")]
        public User CompletedBy { get; set; }
        [JsonProperty("completionDate")]
        public DateTime? CompletionDate { get; set; }
        [JsonProperty("cancellationReason")]
        public string CancellationReason { get; set; }
        [JsonProperty("documentList")]
        public IEnumerable<Document> DocumentList { get; set; }
        /// <summary>
        /// The key here is "TasksCount" with a capital T, while TasksCount further down binds
        /// "tasksCount". The two keys differ only in case, so each exact match feeds a different
        /// property: this one as int, the other as long.
        /// </summary>
        [JsonProperty("TasksCount")]
        public int TaskCount { get; set; }
        [JsonProperty("activeTasksCount")]
        public int ActiveTasksCount { get; set; }
        [JsonProperty("completedTasksCount")]
        public int CompletedTasksCount { get; set; }
        [JsonProperty("assistanceRequiredTasksCount")]
        public int AssistanceRequiredTasksCount { get; set; }
        [JsonProperty("overdueTasksCount")]
        public int OverdueTasksCount { get; set; }
        [JsonProperty("overdueInProgressTasksCount")]
        public int OverdueInProgressTasksCount { get; set; }
        [JsonProperty("overdueCompletedTasksCount")]
        public int OverdueCompletedTasksCount { get; set; }
        [JsonProperty("inProgressTasksCount")]
        public int InProgressTasksCount { get; set; }
        /// <summary>
        /// Nullable int, so a missing value stays distinct from zero. The two elapsed-time fields
        /// after it arrive as strings and are not parsed here.
        /// </summary>
        [JsonProperty("completionTime")]
        public int? CompletionTime { get; set; }
        [JsonProperty("completionElapsedTime")]
        public string CompletionElapsedTime { get; set; }
        [JsonProperty("cancellationElapsedTime")]
        public string CancellationElapsedTime { get; set; }
        [JsonProperty("activeTime")]
        public int? ActiveTime { get; set; }
        [JsonProperty("repetitiveInstance")]
        public bool RepetitiveInstance { get; set; }
        [JsonProperty("repetitive")]
        public bool Repetitive { get; set; }
        [JsonProperty("periodicity")]
        public string Periodicity { get; set; }
        [JsonProperty("repeatAt")]
        public string RepeatAt { get; set; }
        [JsonProperty("repeatEnabled")]
        public bool RepeatEnabled { get; set; }
        [JsonProperty("tasksCount")]
        public long TasksCount { get; set; }
        [JsonProperty("inactiveTasksCount")]
        public long InactiveTasksCount { get; set; }
        [JsonProperty("assistanceRequiredInProgressTasksCount")]
        public long AssistanceRequiredInProgressTasksCount { get; set; }
        [JsonProperty("assistanceRequiredCompletedTasksCount")]
        public long AssistanceRequiredCompletedTasksCount { get; set; }
    }
}
