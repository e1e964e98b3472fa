/*
 * Carries one comment; EnviarComemnts sends it with only description and hash_id filled in.
 */
using System;

namespace BrileRen.Models
{
    public class Comments
    {
        public string hash_id { get; set; }
        public string description { get; set; }
        public UsuarioLogado user { get; set; }
        public DateTime created_at { get; set; }
    }
}
