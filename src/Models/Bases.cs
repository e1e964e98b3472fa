/*
 * Holds one base from the configuration/bases.json list, and is the type Relprev uses for its
 * base.
 */
using System;

namespace BrileRen.Models
{
    public class Bases
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool situation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }
}
