/*
 * Describes a report as the list, search, send and comment calls in ServiceWS return it, with its
 * aircraft, base, comments, attachments and author nested as objects. ConfigurationAircraft and
 * ConfigurationBase repeat the shapes of Aircrafts and Bases, except that ConfigurationAircraft
 * types its model and operator ids as int. Attachments describes one stored file by URL, with
 * flags for its media kind.
 */
using System;
using System.Collections.Generic;

namespace BrileRen.Models
{
    public class Relprev
    {
        public int id { get; set; }
        public string cod_uniq { get; set; }
        public string subject { get; set; }
        public string place { get; set; }
        public string event_date { get; set; }
        public string event_time { get; set; }

        /// <summary>
        /// The nested aircraft and base use Aircrafts and Bases, so the aircraft's model and
        /// operator ids arrive here as strings.
        /// </summary>
        public Aircrafts configuration_aircraft { get; set; }
        public Bases configuration_base { get; set; }
        public string personnel_involved { get; set; }

        public string report { get; set; }

        public List<Comments> comments { get; set; }
        public List<Attachments> attachments { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public UsuarioLogado user { get; set; }
        /// <summary>
        /// hash_id is the key that GetRelprevAnonymous and EnviarComemnts send to reach this
        /// report.
        /// </summary>
        public string hash_id { get; set; }
        
        public string name { get; set; }
        public string status { get; set; }

    }

    
    public class ConfigurationAircraft
    {
        public int id { get; set; }
        public string prefix { get; set; }
        public int configuration_aircraft_model_id { get; set; }
        public int configuration_operator_id { get; set; }
        public bool situation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class Attachments
    {
        public string anexo_content_type { get; set; }
        public string anexo_file_name { get; set; }
        public string url { get; set; }
        public bool video_type { get; set; }
        public bool audio_type { get; set; }
        public bool image_type { get; set; }
    }

    public class ConfigurationBase
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool situation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

}
