/*
 * Generic rule that checks a value of type T and holds a message string.
 */
namespace zenvevan.Core.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }
        bool Check(T value);
    }
}
