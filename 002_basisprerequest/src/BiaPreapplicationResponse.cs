using System.Collections.Generic;

namespace basis.prerequest
{
    /// <summary>
    /// Page fields are deserialized but not read; only the list is used.
    /// </summary>
    public class BiaPreapplicationResponse 
    {
        public int currentPage {get; set;}
        public int totalPages {get; set;}
        public List<BiaPreapplicationItem> preapplicationList {get; set;}
    }

}
