using System.Collections.Generic;

namespace MSWData.KorisniciValidation
{
    /// <summary>
    /// A required field: an empty or blank value is an error naming the field.
    /// </summary>
    public class GeneralValidator
    {
        private readonly List<string> errors = new List<string>();

        public string NazivPolja { get; set; }

        public IEnumerable<string> Errors => errors;

        public bool Validate(string value)
        {
            errors.Clear();
            if (string.IsNullOrWhiteSpace(value))
            {
                errors.Add($"Polje {NazivPolja} je obavezno.");
            }

            return errors.Count == 0;
        }
    }

    /// <summary>
    /// The password must be given and repeated the same.
    /// </summary>
    public class PasswordValidator
    {
        private readonly List<string> errors = new List<string>();

        public IEnumerable<string> Errors => errors;

        public bool Validate(string password, string repeated)
        {
            errors.Clear();
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(repeated))
            {
                errors.Add("Lozinka mora biti uneta dva puta.");
            }
            else if (password != repeated)
            {
                errors.Add("Ponovljena lozinka se ne slaže sa lozinkom.");
            }

            return errors.Count == 0;
        }
    }
}
