using System.Text.RegularExpressions;

namespace zenvevan.Core.Validations
{
    /// <summary>
    /// Passes for a text shaped like an e-mail address: name@domain.tld.
    /// </summary>
    public class EmailRule<T> : IValidationRule<T>
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            var text = value as string;
            return text != null && EmailRegex.IsMatch(text.Trim());
        }
    }
}
