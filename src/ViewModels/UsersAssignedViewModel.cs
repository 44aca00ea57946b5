using System.Collections.Generic;
using zenvevan.ViewModels.Base;
using Xamarin.Forms.MultiSelectListView;

namespace zenvevan.ViewModels
{
    /// <summary>
    /// To show users supervised by a leader assigned to task
    /// </summary>
    public class UsersAssignedViewModel
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public MultiSelectObservableCollection<UserAssignedBaseViewModel> UserAssigned { get; set; }

        public UsersAssignedViewModel()
        {
        }

        /// <summary>
        /// clase constructora
        /// </summary>
        /// <param name="users"></param>
        public UsersAssignedViewModel(List<UserAssignedBaseViewModel> users)
        {
            UserAssigned = new MultiSelectObservableCollection<UserAssignedBaseViewModel>();

            foreach (var user in users)
            {
                // Each user starts unselected.
                UserAssigned.Add(user,false);
            }
        }
        
    }
}
