// Stand-in for the CDS model's validation of a DNS domain name.
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace IpPbx.Configuration.Model.DataAnnotations
{
    public class DomainAttribute : ValidationAttribute
    {
        private static readonly Regex Domain = new Regex(@"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");

        public override bool IsValid(object value)
        {
            return value is string text && Domain.IsMatch(text);
        }
    }
}
