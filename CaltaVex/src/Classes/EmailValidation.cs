using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CaltaVex.Classes
{
  public class EmailValidation : ValidationAttribute
  {
    private bool _invalid;

    /** Regex to identify and break apart our email **/
    private static readonly Regex DomainNameConvert = new Regex(@"(@)(.+)$");

    /** We have to leave it loose, otherwise new user under-the-wire activation addresses fail as mis-typed **/
    private static readonly Regex
      MailMatchRegex = new Regex(@"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);


    public EmailValidation()
      : base(@"Invalid Email Format") {
    }

    public override bool IsValid(object value) {
      // Any value that is not a string casts to null and is reported invalid.
      return IsValidEmail(value as string);
    }


    public bool IsValidEmail(string strIn) {
      // This is reset on every call so that an IDN failure from an earlier address does not fail
      // this one.
      _invalid = false;

      if (String.IsNullOrEmpty(strIn))
        return false;

      // Use IdnMapping class to convert Unicode domain names.
      strIn = DomainNameConvert.Replace(strIn, DomainMapper);
      // An address whose domain cannot be mapped to ASCII fails even if the pattern would match.
      return !_invalid && MailMatchRegex.IsMatch(strIn);
    }

    private string DomainMapper(Match match) {
      var idn = new IdnMapping();

      // Group 2 runs from the first '@' to the end. For example, "bücher.de" is mapped to
      // "xn--bcher-kva.de" before matching.
      var domainName = match.Groups[2].Value;
      try {
        domainName = idn.GetAscii(domainName);
      }
      catch (ArgumentException) {
        _invalid = true;
      }
      return match.Groups[1].Value + domainName;
    }
  }
}
