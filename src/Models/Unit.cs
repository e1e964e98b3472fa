/*
 * Holds one id and name pair from the configuration/units list.
 */
namespace BrileRen.Models
{
    public class Unit
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
