/*
 * Outcome starts invalid with ResultCode "Undefined" until a request sets both fields.
 */
namespace basis.prerequest
{
  public class BiaResult
  {
    public bool Valid { get; set; }
    public string ResultCode { get; set; }

    public BiaResult()
    {
      this.Valid = false;
      this.ResultCode = "Undefined";
    }
  }      
}
