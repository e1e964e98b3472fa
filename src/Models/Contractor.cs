/*
 * Holds one id and name pair from the configuration/contractors.json list.
 */
namespace BrileRen.Models
{
    public class Contractor
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
