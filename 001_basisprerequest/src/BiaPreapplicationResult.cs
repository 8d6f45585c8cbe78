/*
 * Search outcome; PreapplicationResponse is set only when Valid is true.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class BiaPreapplicationResult : BiaResult
    {
        public BiaPreapplicationResponse PreapplicationResponse;
    }
}
