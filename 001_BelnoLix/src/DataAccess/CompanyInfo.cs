/*
 * Plain holder of a company's contact details. The static SelectedCompany lets the whole app share
 * one current instance.
 */
namespace DrameTia
{
    public class CompanyInfo
    {
        public CompanyInfo()
        {
        }

        public static CompanyInfo SelectedCompany { get; set; }

        public string CompanyName { get; set; }
        public string CompanyAddress1 { get; set; }
        public string CompanyAddress2 { get; set; }
        public string CompanyPhone { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
    }
}
