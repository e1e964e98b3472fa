/*
 * Holds one aircraft from the configuration/aircrafts.json list, and is also the type Relprev
 * nests; here the model and operator ids are strings.
 */
using System;

namespace BrileRen.Models
{
    public class Aircrafts
    {
        public int id { get; set; }
        public string prefix { get; set; }
        public string configuration_aircraft_model_id { get; set; }

        public string configuration_operator_id { get; set; }
        public bool situation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }
}
