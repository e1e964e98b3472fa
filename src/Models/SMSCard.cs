/*
 * Holds a card in the form SendSMSCard and EditSMSCard post it whole and the server returns it.
 * SmsCardEdit is what GetSmsCard parses, and it pairs the card with an sms_manager flag.
 */
using System;

namespace BrileRen.Models
{
    public class SmsCard
    {
        public int id { get; set; }
        public string observation { get; set; }
        public string recommendation { get; set; }
        public string risk_analysis_id { get; set; }
        public string configuration_unit_id { get; set; }
        public string place { get; set; }
        public string area_management { get; set; }
        public string event_date { get; set; }
        public string event_hour { get; set; }
        public string observator { get; set; }
        public string number_of_people { get; set; }
        public string number_of_deviations { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public string status { get; set; }
        public string corrective_action { get; set; }
        public string close_date { get; set; }
        public string relprev_id { get; set; }
        /// <summary>
        /// This is a single Attachments object, not a list as in Relprev.
        /// </summary>
        public Attachments attchments_url { get; set; }
        public Deviation deviation { get; set; }
        public Unit configuration_unit { get; set; }
        public string hash_id { get; set; }
    }
    public class SmsCardEdit
    {
        /// <summary>
        /// These are public fields rather than properties; Json.NET still fills them when
        /// GetSmsCard deserializes.
        /// </summary>
        public SmsCard sms_card;
        public bool sms_manager;
    }
}
