/*
 * Exposes a settable IsValid flag for objects that carry validation state.
 */
namespace zenvevan.Core.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
