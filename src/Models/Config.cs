/*
 * Maps the SQLite Config table; the database assigns id on insert.
 */
using SQLite;

namespace BrileRen.Models
{
    [Table("Config")]
    public class Config
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public bool KeepLoggingIn { get; set; }
    }
}
