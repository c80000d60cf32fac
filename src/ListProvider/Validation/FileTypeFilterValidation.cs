/*
 * Validates a semicolon-separated list of file name patterns entered through a WPF binding. Null
 * or a non-string value fails.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Validation
{
   public class FileTypeFilterValidation : ValidationRule
   {
       public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
       {
           if (value != null && value is String)
           {
               var input = (String)value;
               // Empty pieces are dropped, so "*.jpg;;" checks only "*.jpg", and an empty string
               // passes because All is true for no items.
               var values = input.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
               
               // No piece may contain a backslash, slash, colon, quote, angle bracket, pipe, tab
               // or line break. Wildcards are allowed, so "*.jpg" passes and "c:\*.txt" fails.
               if (values.All(s => Regex.Match(s, @"^[^\\/:""<>|\t\r\n]*$",RegexOptions.IgnoreCase).Success))
               {
                   return new ValidationResult(true, string.Empty);
               }
           }

           return new ValidationResult(false, "Please use the following format: '*.jpg;desktop.ini;log*.txt'");
       }
   }
}
