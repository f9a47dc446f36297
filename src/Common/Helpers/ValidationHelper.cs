/*
 * Simple format checks for user input; each returns false rather than throwing on blank or bad
 * values.
 */
using System;
using System.Net.Mail;

namespace GaldeRix.Common.Helpers
{
    public class ValidationHelper
    {
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                MailAddress m = new MailAddress(email);

                // Requiring the parsed address to equal the input rejects forms that MailAddress
                // accepts but rewrites, such as a display name with angle brackets.
                return (m.Address == email);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidIdentifier(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                return false;

            if (identifier.Length < 8)
                return false;

            // The value must parse as Int32, so with the 8-character minimum "12345678" passes
            // while an 11-digit value overflows and fails.
            if (!Int32.TryParse(identifier, out _))
                return false;

            return true;
        }

        public static bool IsValidPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            if (phoneNumber.Length < 8)
                return false;

            return true;
        }
    }
}
