/*
 * One search page: its number, the page count that bounds Program's loop, and its items.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class BiaPreapplicationResponse
    {
        public int currentPage { get; set; }
        public int totalPages { get; set; }
        public List<BiaPreapplicationItem> preapplicationList { get; set; }
    }
}
