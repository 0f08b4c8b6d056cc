/*
 * Holds one task line: a product, a site, and parameter values both as one string and as a
 * key-value dictionary, each starting empty rather than null.
 */
using System.Collections.Generic;

namespace DrameTia
{
    public class TaskExDetail
    {
        public int Id { get; set; }
        public ProductEx Product { get; set; }
        public SiteEx Site { get; set; }
        public string ParameterValueSt { get; set; }
        public Dictionary<string, string> ParameterValues { get; set; }

        public TaskExDetail()
        {
            ParameterValueSt = "";
            ParameterValues = new Dictionary<string, string>();
        }
    }
}
