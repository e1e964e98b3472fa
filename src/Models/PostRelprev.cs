/*
 * Request body that SendRelprev serializes to JSON. Every field is a string, the ids, date and
 * time included, and the reply is read back as a Relprev.
 */
namespace BrileRen.Models
{
    public class PostRelprev
    {
        public string subject { get; set; }
        public string place { get; set; }
        public string event_date { get; set; }
        public string event_time { get; set; }

        public string configuration_aircraft_id { get; set; }
        public string configuration_base_id { get; set; }
        public string personnel_involved { get; set; }

        public string report { get; set; }
        public string name { get; set; }
        public string configuration_contractor_id { get; set; }
        public string other_contractor { get; set; }
    }
}
