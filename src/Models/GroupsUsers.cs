using System.Collections.Generic;
using zenvevan.ViewModels;
using zenvevan.ViewModels.Base;

namespace zenvevan.Models
{
    /// <summary>
    /// A client group with its users, as listed on the user management pages. GroupVisible
    /// raises a change so that toggling it opens or closes the group on screen.
    /// </summary>
    public class GroupsUsers : ExtendedBindableObject
    {
        private bool groupVisible;

        public int IdGroup { get; set; }
        public string NameGroup { get; set; }
        public List<UserAssignedBaseViewModel> Users { get; set; }

        public bool GroupVisible
        {
            get => groupVisible;
            set
            {
                if (groupVisible == value)
                    return;
                groupVisible = value;
                OnPropertyChanged(nameof(GroupVisible));
            }
        }
    }
}
