/*
 * Small JSON payload models for changing a task's description, or its location text together with
 * its coordinates.
 */
using Newtonsoft.Json;

namespace zenvevan.Models.Business
{
    public class TaskUpdateDescriptionModel
    {
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class TaskUpdateLocationModel
    {
        /// <summary>
        /// Both values start as empty strings, so a new instance serializes "" instead of null.
        /// </summary>
        public TaskUpdateLocationModel()
        {
            Location = string.Empty;
            Coordinates = string.Empty;
        }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("coordinates")]
        public string Coordinates { get; set; }
    }
}
