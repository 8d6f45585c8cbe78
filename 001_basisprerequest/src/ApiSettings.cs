/*
 * Holds API login credentials and page size, deserialized from appsettings.json.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class ApiSettings
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public int Pagesize { get; set; }
    }
}
