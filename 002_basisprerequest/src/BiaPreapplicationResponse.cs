using System.Collections.Generic;

namespace basis.prerequest
{
    /// <summary>
    /// One page of the result; totalPages bounds the paging loop in Main, currentPage is not read.
    /// </summary>
    public class BiaPreapplicationResponse 
    {
        public int currentPage {get; set;}
        public int totalPages {get; set;}
        public List<BiaPreapplicationItem> preapplicationList {get; set;}
    }

}
