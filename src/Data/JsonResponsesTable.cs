using SQLite;
using zenvevan.Models;

namespace zenvevan.Data
{
    /// <summary>
    /// SQLite cache row holding one raw JSON response, filed by response type, plan and task. A
    /// key part that does not apply is 0.
    /// </summary>
    [Table("JsonResponsesTable")]
    public class JsonResponsesTable
    {
        /// <summary>
        /// SQLite assigns the Id on insert, so leave it unset for new rows.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public TypeResponse TypeResponse { get; set; }
        public int IdPlan { get; set; }
        public int IdTask { get; set; }
        public string JsonResponse { get; set; }
    }
}
