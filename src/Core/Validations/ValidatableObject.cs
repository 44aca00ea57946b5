/*
 * Setting Value does not validate it. A caller must call Validate, which replaces Errors and
 * IsValid and raises change notifications for both, so bound error labels refresh.
 */
using System.Collections.Generic;
using System.Linq;
using zenvevan.ViewModels.Base;

namespace zenvevan.Core.Validations
{
    /// <summary>
    /// A bindable value with its validation rules. Validate fills Errors with the message of every
    /// failing rule; IsValid stays true until a validation fails.
    /// </summary>
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        private List<string> errors;
        private T value;
        private bool isValid;

        public List<IValidationRule<T>> Validations { get; }

        public List<string> Errors
        {
            get => errors;
            set
            {
                errors = value;
                OnPropertyChanged(nameof(Errors));
            }
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsValid
        {
            get => isValid;
            set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public ValidatableObject()
        {
            // Starts valid with an empty list, so a field shows no error before its first
            // validation.
            isValid = true;
            errors = new List<string>();
            Validations = new List<IValidationRule<T>>();
        }

        public bool Validate()
        {
            // A new list is assigned on each call, so the Errors setter fires. Rules run in the
            // order they were added, and a failing rule with a null message adds a null entry.
            Errors = Validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            // With no rules there are no errors, so an empty Validations list always validates
            // true.
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
