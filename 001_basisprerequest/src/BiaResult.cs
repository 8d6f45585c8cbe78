/*
 * Shared outcome: a success flag, or the HTTP status name on failure.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class BiaResult
    {
        public bool Valid { get; set; }
        public string ResultCode { get; set; }
      
    }
}
