/*
 * Adds one parsed page of pre-applications to the shared outcome fields.
 */
namespace basis.prerequest
{
  public class BiaPreapplicationResult : BiaResult
  {
    public BiaPreapplicationResponse PreapplicationResponse;
  }    
}
