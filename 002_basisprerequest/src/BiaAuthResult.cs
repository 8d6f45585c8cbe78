/*
 * Adds the parsed login response to the shared validity flag and result code.
 */
namespace basis.prerequest
{
    public class BiaAuthResult: BiaResult
    {
        public BiaAuthResponse AuthResponse;
    }
}
