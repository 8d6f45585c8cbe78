namespace basis.prerequest
{
    public class ApiSettings
    {
        public string Login {get; set;}
        public string Password {get; set;}
        /// <summary>
        /// Used as the page size in the request path.
        /// </summary>
        public int Pagesize {get; set;} = 10;
    }
}
