/*
 * Task data shape read and written with Newtonsoft.Json, each property bound to a fixed JSON key
 * through JsonProperty. It carries a task's text, status flags, place (both as text and as
 * optional latitude and longitude), the users, members, groups and documents attached to it, and a
 * user and optional date for each activation, cancellation, completion and in-progress step. Its
 * only logic is in CompletionTime, which turns an incoming null into zero; RepeatAt's conversion
 * is handed to a custom converter.
 */
using Newtonsoft.Json;
using zenvevan.Core.Helpers;
using zenvevan.Models.Users;
using System;
using System.Collections.Generic;

namespace zenvevan.Models.Business
{
    public class TaskModel
    {
        /// <summary>
        /// Backing field for CompletionTime; it stays null until the setter runs, because it has no
        /// initializer.
        /// </summary>
        private int? completionTime;

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("plannedTaskId")]
        public int PlannedTaskId { get; set; }

        [JsonProperty("isPlanned")]
        public bool IsPlanned { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("completionTime")]
        public int? CompletionTime
        {
            get
            {
                return completionTime;
            }
            set
            {
                // A null value is stored as 0, so JSON "completionTime": null gives 0, while a
                // missing key never calls the setter and leaves the value null.
                if (value is null)
                    completionTime = 0;
                else
                    completionTime = value;
            }
        }

        [JsonProperty("coordinates")]
        public string Coordinates { get; set; }

        [JsonProperty("autoActivate")]
        public bool AutoActivate { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// Nullable, so a task without coordinates keeps null instead of a misleading 0.0;
        /// Coordinates holds the location as a separate string.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        /// <summary>
        /// None of the lists has an initializer, so each is null when its key is missing from the
        /// JSON and callers must check before iterating.
        /// </summary>
        [JsonProperty("userList")]
        public List<ClientUser> UserList { get; set; }

        /// <summary>
        /// The key is capitalized, unlike every other key here, so serialized output writes
        /// "MemberList" as it stands.
        /// </summary>
        [JsonProperty("MemberList")]
        public List<Member> MemberList { get; set; }

        [JsonProperty("groupList")]
        public List<Group> GroupList { get; set; }

        [JsonProperty("documentList")]
        public List<Document> DocumentList { get; set; }

        /// <summary>
        /// Tags is a single string, while TagList further down carries tags as a list; both are
        /// mapped to separate keys.
        /// </summary>
        [JsonProperty("tags")]
        public string Tags { get; set; }

        /// <summary>
        /// Each action below pairs the user who performed it with a nullable date, left null while
        /// that step has not been reported.
        /// </summary>
        [JsonProperty("activatedByUser")]
        public User ActivatedByUser { get; set; }

        [JsonProperty("activationDate")]
        public DateTime? ActivationDate { get; set; }

        [JsonProperty("cancelledByUser")]
        public User CancelledByUser { get; set; }

        [JsonProperty("cancellationDate")]
        public DateTime? CancellationDate { get; set; }

        [JsonProperty("completedByUser")]
        public User CompletedByUser { get; set; }

        [JsonProperty("completionDate")]
        public DateTime? CompletionDate { get; set; }

        [JsonProperty("inProgressByUser")]
        public User InProgressByUser { get; set; }

        [JsonProperty("inProgressDate")]
        public DateTime? InProgressDate { get; set; }

        [JsonProperty("completeTime")]
        public string CompleteTime { get; set; }

        [JsonProperty("assistanceRequired")]
        public bool AssistanceRequired { get; set; }

        [JsonProperty("schedule")]
        public DateTime? Schedule { get; set; }

        [JsonProperty("userConfirmation")]
        public int UserConfirmation { get; set; }

        [JsonProperty("repetitiveInstance")]
        public bool RepetitiveInstance { get; set; }

        [JsonProperty("tagList")]
        public List<string> TagList { get; set; }

        [JsonProperty("isOverdue")]
        public bool IsOverdue { get; set; }

        [JsonProperty("totalChatMessages")]
        public int TotalChatMessages { get; set; }

        [JsonProperty("totalUnreadChatMessages")]
        public int TotalUnreadChatMessages { get; set; }

        [JsonProperty("repetitive")]
        public bool Repetitive { get; set; }

        [JsonProperty("periodicity")]
        public string Periodicity { get; set; }

        /// <summary>
        /// The custom converter handles this value instead of the default string handling, even
        /// though the property is typed as a string.
        /// </summary>
        [JsonProperty("repeatAt")]
        [JsonConverter(typeof(StringToLocalDateTimeConverter))]
        public string RepeatAt { get; set; }

        [JsonProperty("repeatEnabled")]
        public bool RepeatEnabled { get; set; }

        [JsonProperty("totalUsers")]
        public int TotalUsers { get; set; }
    }
}
