/*
 * Testimony is one entry of the list GetTestimonies parses, with an original and an edited video,
 * each given by URL and thumbnail, plus flags for the media kind. Testimony64 holds a description,
 * a file and a name as plain strings.
 */
using System;

namespace BrileRen.Models
{
    public class Testimony
    {
        public int id { get; set; }
        public string description { get; set; }
        public bool publish { get; set; }
        public string subtitle { get; set; }
        public string name { get; set; }
        public Video video_original { get; set; }
        public Video video_edited { get; set; }
        public DateTime created_at { get; set; }
        public bool video_type { get; set; }
        public bool image_type { get; set; }
        public bool audio_type { get; set; }
    }
    public class Video
    {
        public string url { get; set; }
        public string thumb { get; set; }
    }
    public class Testimony64 {
        public string description { get; set; }
        public string file { get; set; }
        public string name { get; set; }
    }
}
