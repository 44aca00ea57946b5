/*
 * Holds a user's identity and display fields for binding. It implements IRefreshPropertiesService,
 * so an owner can make the view re-read the username and picture. A refresh command registered in
 * the base Commands collection runs that same refresh.
 */
using zenvevan.Models;
using zenvevan.ViewModels.Base;
using System;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class ProfileViewModel : ViewModelBase, IRefreshPropertiesService
    {
        #region ATTRIBUTES
        int id;
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                {
                    return;
                }
                id = value;
                OnPropertyChanged(nameof(Id));
                RaisePropertyChanged(() => Id);

            }
        }

        int roleId;
        public int RoleId
        {
            get { return roleId; }
            set
            {
                if (roleId == value)
                {
                    return;
                }
                roleId = value;
                OnPropertyChanged(nameof(RoleId));
                RaisePropertyChanged(() => RoleId);
            }
        }

        string username;
        public string Username
        {
            get { return username; }
            set
            {
                if (String.Equals(username, value))
                {
                    return;
                }
                username = value;
                OnPropertyChanged(nameof(Username));
                RaisePropertyChanged(() => Username);
            }
        }
        
        string picUrl;
        public string PicUrl
        {
            get { return picUrl; }
            set
            {
                if (String.Equals(picUrl, value))
                {
                    return;
                }
                picUrl = value;
                OnPropertyChanged(nameof(PicUrl));
                RaisePropertyChanged(() => PicUrl);
            }
        }
        #endregion

        public ProfileViewModel()
        {
            // The command is stored under this key, and the key is matched exactly as written,
            // including its trailing space.
            Commands.Add("RefreshCreditsCommand ", new Command(RefreshCreditsCommand));
        }
        /// <summary>
        /// Raises notifications without changing values, so the view re-reads both even when the
        /// equality guards would skip a reassignment. Id and RoleId are not included.
        /// </summary>
        public void RefreshProperties()
        {
            OnPropertyChanged(nameof(Username));
            OnPropertyChanged(nameof(PicUrl));
        }
        /// <summary>
        /// This only delegates to RefreshProperties, so the command and the interface method behave
        /// the same.
        /// </summary>
        public void RefreshCreditsCommand()
        {
            RefreshProperties();
        }
    }
}
