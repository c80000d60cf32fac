/*
 * Validation rule that fails a non-empty string when no directory exists at that path, and passes
 * everything else.
 */
using System;
using System.Windows.Controls;
using System.IO;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Validation
{
    /// <summary>
    /// Checks to ensure the folder exists
    /// </summary>
    public class FolderExistsValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null, empty and non-string values skip the directory check and pass, so an unset
            // field is never flagged.
            if (value is string && !String.IsNullOrEmpty((string)value))
            {
                if (!Directory.Exists((string)value))
                {
                    return new ValidationResult(false, "Path is not valid");
                }
            }

            return new ValidationResult(true, String.Empty);
        }
    }
}
