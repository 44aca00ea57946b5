/*
 * Holds one log entry for binding: an id, a profile photo URL, a date, a description and a group
 * list. Each setter raises change notification only when its value actually changes. The display
 * time string is derived from Date and is announced whenever Date changes.
 */
using System.Collections.Generic;
using zenvevan.ViewModels.Base;
using zenvevan.Models.Constants;
using zenvevan.Models.Users;

namespace zenvevan.ViewModels
{
    public class LogViewModel : ViewModelBase
    {
        private int id;
        private string profilePhotoUrl;
        private System.DateTime date;
        private string description;
        private List<Group> groupList;

        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string ProfilePhotoUrl
        {
            get { return profilePhotoUrl; }
            set
            {
                if (string.Equals(profilePhotoUrl, value)) return;
                profilePhotoUrl = value;
                OnPropertyChanged(nameof(ProfilePhotoUrl));
            }
        }

        public System.DateTime Date
        {
            get { return date; }
            set
            {
                if (System.DateTime.Equals(date, value)) return;
                date = value;
                // StringTimeHistory reads Date, so the view is told to refresh it as part of the
                // same change.
                OnPropertyChanged(nameof(StringTimeHistory));
                OnPropertyChanged(nameof(Date));
            }
        }

        /// <summary>
        /// Formatted on every read with the short-hours format from ApiConstants.
        /// </summary>
        public string StringTimeHistory => Date.ToString(ApiConstants.ShortHoursFormat);

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value)) return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public List<Group> GroupList
        {
            get { return groupList; }
            set
            {
                // Reference comparison: replacing the list with a different instance notifies, but
                // editing the existing list does not.
                if (Equals(groupList, value)) return;
                groupList = value;
                OnPropertyChanged(nameof(GroupList));
            }
        }
    }
}
