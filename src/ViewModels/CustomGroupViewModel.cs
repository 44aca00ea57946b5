/*
 * Holds one group's selection flag, id, name and owning user id as bindable state. Each setter
 * compares the incoming value with the stored one, returns early when they are equal, and
 * otherwise stores it and raises PropertyChanged with that property's name, so listeners see only
 * real changes.
 */
using System;
namespace zenvevan.ViewModels
{
    public class CustomGroupViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private bool isSelected;
        private int group_id;
        private string group_name;
        private int user_id;


        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                else
                {
                    isSelected = value;
                    // This name is a string literal rather than nameof, so renaming the property
                    // would leave the event carrying the old name.
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public int Id
        {
            get { return group_id; }
            set
            {
                if (group_id == value)
                {
                    return;
                }
                group_id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string GroupName
        {
            get { return group_name; }
            set
            {
                // The comparison is ordinal, so "Team" to "team" raises an event, while null to
                // null does not.
                if (string.Equals(group_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                group_name = value;
                OnPropertyChanged(nameof(GroupName));
            }
        }

        public int IdUser
        {
            get { return user_id; }
            set
            {
                if (user_id == value)
                {
                    return;
                }
                user_id = value;
                OnPropertyChanged(nameof(IdUser));
            }
        }   

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given, but every setter
        /// here passes the name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // With no subscribers, the null-conditional skips the call and no event is raised.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
