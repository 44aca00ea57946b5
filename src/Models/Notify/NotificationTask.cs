/*
 * Holds one task sent with a notification, as Newtonsoft.Json reads it: a nested ActivatedPlan, a
 * PlanTaskStatus, title, scheduling, repetition and chat counters. Unlike TaskBaseModel and
 * ActivedTask, it types most user, group, document and location fields as object or List<object>,
 * so those values stay as raw JSON tokens. Its dates use three different types.
 */
using Newtonsoft.Json;
using zenvevan.Models.Business;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Notify
{
    public class NotificationTask
    {
        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// A full ActivatedPlan, not the object used in ActivedTask, so nested keys bind through
        /// that class's attributes.
        /// </summary>
        [JsonProperty("activatedPlan")]
        public ActivatedPlan ActivatedPlan { get; set; }

        [JsonProperty("plannedTaskId")]
        public int PlannedTaskId { get; set; }

        [JsonProperty("isPlanned")]
        public bool IsPlanned { get; set; }

        /// <summary>
        /// Not nullable, so a missing status leaves the enum's zero value.
        /// </summary>
        [JsonProperty("status")]
        public PlanTaskStatus Status { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("completionTime")]
        public long CompletionTime { get; set; }

        [JsonProperty("autoActivate")]
        public bool AutoActivate { get; set; }

        /// <summary>
        /// Typed object, so a number, string or null arrives as whatever token Newtonsoft.Json
        /// produced. TaskBaseModel types latitude and longitude as double? instead.
        /// </summary>
        [JsonProperty("coordinates")]
        public object Coordinates { get; set; }

        [JsonProperty("latitude")]
        public object Latitude { get; set; }

        [JsonProperty("longitude")]
        public object Longitude { get; set; }

        /// <summary>
        /// Each element is a raw JSON token, and an object element arrives as a JObject, not a
        /// ClientUser.
        /// </summary>
        [JsonProperty("userList")]
        public List<object> UserList { get; set; }

        [JsonProperty("groupList")]
        public List<object> GroupList { get; set; }

        [JsonProperty("memberList")]
        public List<object> MemberList { get; set; }

        [JsonProperty("documentList")]
        public object DocumentList { get; set; }

        [JsonProperty("tags")]
        public string Tags { get; set; }

        [JsonProperty("activatedByUser")]
        public object ActivatedByUser { get; set; }

        /// <summary>
        /// Kept as a string, while InProgressDate and Schedule are DateTimeOffset? and
        /// CompletionDate is object, so code reading these dates must handle each type separately.
        /// </summary>
        [JsonProperty("activationDate")]
        public string ActivationDate { get; set; }

        [JsonProperty("inProgressByUser")]
        public object InProgressByUser { get; set; }

        [JsonProperty("inProgressDate")]
        public DateTimeOffset? InProgressDate { get; set; }

        [JsonProperty("completedByUser")]
        public object CompletedByUser { get; set; }

        [JsonProperty("completionDate")]
        public object CompletionDate { get; set; }

        [JsonProperty("completeTime")]
        public object CompleteTime { get; set; }

        [JsonProperty("inProgressTime")]
        public object InProgressTime { get; set; }

        [JsonProperty("assistanceRequired")]
        public bool AssistanceRequired { get; set; }

        [JsonProperty("schedule")]
        public DateTimeOffset? Schedule { get; set; }

        [JsonProperty("userConfirmation")]
        public long UserConfirmation { get; set; }

        [JsonProperty("repetitiveInstance")]
        public bool RepetitiveInstance { get; set; }

        [JsonProperty("repetitive")]
        public bool Repetitive { get; set; }

        [JsonProperty("periodicity")]
        public string Periodicity { get; set; }

        [JsonProperty("repeatAt")]
        public string RepeatAt { get; set; }

        [JsonProperty("tagList")]
        public List<string> TagList { get; set; }

        [JsonProperty("isOverdue")]
        public bool IsOverdue { get; set; }

        [JsonProperty("repeatEnabled")]
        public bool RepeatEnabled { get; set; }

        /// <summary>
        /// A long counter. A missing key leaves zero, the same value as a task with no messages.
        /// </summary>
        [JsonProperty("totalChatMessages")]
        public long TotalChatMessages { get; set; }

        [JsonProperty("totalUnreadChatMessages")]
        public long TotalUnreadChatMessages { get; set; }
    }
}
