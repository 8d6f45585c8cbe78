/*
 * Token payload from the login call; property names mirror the JSON fields exactly for
 * deserialization.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class BiaAuthResponse
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
        public bool is_temporary_password { get; set; }

    }
}
