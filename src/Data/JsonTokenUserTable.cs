using SQLite;

namespace zenvevan.Data
{
    /// <summary>
    /// SQLite row holding the raw JSON of the signed-in user's token (a UserToken). There is at
    /// most one row.
    /// </summary>
    [Table("JsonTokenUserTable")]
    public class JsonTokenUserTable
    {
        public int IdUser { get; set; }
        public string Token { get; set; }
    }
}
