/*
 * Holds the stored request credentials; client, access_token and uid are sent as headers, but
 * expiry is not.
 */
namespace BrileRen.Models
{
    public class Header
    {
        public string client { get; set; }
        public string access_token { get; set; }
        public string uid { get; set; }
        public int expiry { get; set; }
    }
}
