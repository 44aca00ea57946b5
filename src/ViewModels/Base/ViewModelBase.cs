/*
 * Base view model holding state most pages bind to: a named command map, an error message with its
 * flag, a busy flag and a page item type. Each setter returns early when the value is unchanged
 * and otherwise raises change notifications.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace zenvevan.ViewModels.Base
{
    public class ViewModelBase:ExtendedBindableObject
    {

        /// <summary>
        /// The constructor assigns an empty dictionary, so it is non-null unless a subclass sets
        /// null; only subclasses can replace it.
        /// </summary>
        private Dictionary<string, ICommand> commands;

        public Dictionary<string, ICommand> Commands
        {
            get => commands;
            protected set
            {
                // Equals on a dictionary compares references, so adding or removing entries raises
                // no notification; only assigning another instance does.
                if (Equals(commands, value))
                    return;

                commands = value;
                OnPropertyChanged(nameof(Commands));
            }
        }

        private string errMessage;
        public string ErrMessage
        {
            get => errMessage;
            set
            {
                // Ordinal comparison; two nulls count as equal, while null and an empty string
                // differ, so switching between them notifies.
                if (string.Equals(errMessage, value, System.StringComparison.Ordinal))
                    return;
                errMessage = value;
                OnPropertyChanged(nameof(ErrMessage));
                // The name is raised again through the expression form, so listeners receive two
                // PropertyChanged events for each change.
                RaisePropertyChanged(() => ErrMessage);
            }
        }

        private bool hasError;
        public bool HasError
        {
            get => hasError;
            set
            {
                if (hasError == value)
                    return;
                hasError = value;
                OnPropertyChanged(nameof(HasError));
                RaisePropertyChanged(() => HasError);
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ViewModelBase()
        {
            Commands = new Dictionary<string, ICommand>();
        }

        private int pageItemType;
        public int PageItemType
        {
            get => pageItemType;
            set
            {
                if (pageItemType == value)
                    return;
                pageItemType = value;
                OnPropertyChanged(nameof(PageItemType));
                RaisePropertyChanged(() => PageItemType);
            }
        }
    }
}
