/*
 * Hash_Ids maps a one-column SQLite table, while ListHash_Ids and Hash_Id are the JSON bodies that
 * ServiceWS's anonymous report lookups serialize.
 */
using SQLite;
using System.Collections.Generic;

namespace BrileRen.Models
{
    [Table("Hash_Ids")]
    public class Hash_Ids
    {
        public string key { get; set; }
    }

    public class ListHash_Ids
    {
        public List<string> hash_ids { get; set; }
    }

    public class Hash_Id
    {
        public string hash_id { get; set; }
    }
}
