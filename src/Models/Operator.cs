/*
 * Holds one operator id and label from configuration/operators.json.
 */
namespace BrileRen.Models
{
    public class Operator
    {
        public int id { get; set; }
        public string initials_plus_name { get; set; }
    }
}
