/*
 * Login outcome; AuthResponse is set only when Valid is true.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class BiaAuthResult : BiaResult
    {
        public BiaAuthResponse AuthResponse;
    }
}
