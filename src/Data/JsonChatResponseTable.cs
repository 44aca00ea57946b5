/*
 * Row type for a SQLite table that stores a JSON response string keyed by plan, chat room and last
 * chat code, with an update timestamp.
 */
using SQLite;
using System;

namespace zenvevan.Data
{
    [Table("JsonChatResponseTable")]
    public class JsonChatResponseTable
    {
        /// <summary>
        /// SQLite assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdPlan { get; set; }
        public string ChatRoomCode { get; set; }
        public string JsonResponse { get; set; }
        public string LastCodeChat { get; set; }
        public DateTime DateLastUpdate { get; set; }
    }
}
