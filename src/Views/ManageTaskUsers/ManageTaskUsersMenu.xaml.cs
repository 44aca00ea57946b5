/*
 * Lays out up to four tab-like buttons for assigned and unassigned users and groups, with the
 * layout driven by a bound plan status and the highlight by a bound selected menu. A PlanStatus
 * change rebuilds the inner grid's columns, places the buttons in row 0 and sets their visibility.
 * A SelectedMenu change routes to the matching click handler, which stores the selection and
 * recolors all four buttons. Handlers and the selection property call each other, so a tap both
 * updates the two-way bound value and paints the highlight.
 */
using System;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageTaskUsersMenu : Grid
    {
        /// <summary>
        /// Defaults to Active and binds two-way; a default value does not run the change callback,
        /// which is why OnBindingContextChanged replays it.
        /// </summary>
        public static readonly BindableProperty PlanStatusProperty =
            BindableProperty.Create("PlanStatus", typeof(PlanStatus), typeof(ManageTaskUsersMenu), PlanStatus.Active,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: PlanStatus_PropertyChanged);

        /// <summary>
        /// Defaults to AssignedUsers; because the mode is two-way, selections written by the click
        /// handlers flow back to the binding source.
        /// </summary>
        public static readonly BindableProperty SelectedMenuProperty =
            BindableProperty.Create("SelectedMenu", typeof(UserMenu), typeof(ManageTaskUsersMenu), UserMenu.AssignedUsers,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: SelectedMenu_PropertyChanged);

        private static void PlanStatus_PropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Skips repeated values; callers that must force a redraw pass null as the old value
            // so this comparison fails.
            if (Equals(oldvalue, newvalue) || bindable == null)
                return;

            var menu = (ManageTaskUsersMenu)bindable;
            var planStatus = (PlanStatus)newvalue;

            // Each status gets one equal-width star column per shown button, so Inactive's four
            // columns each take a quarter of the width.
            switch (planStatus)
            {
                case PlanStatus.Inactive:
                    menu.grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}};
                    
                    menu.grid.Children.Add(menu.btnAssignedUsers, 0, 0);
                    menu.grid.Children.Add(menu.btnAssignedGroups, 1, 0);
                    menu.grid.Children.Add(menu.btnUnassignedUsers, 2, 0);
                    menu.grid.Children.Add(menu.btnUnassignedGroups, 3, 0);

                    menu.btnAssignedGroups.IsVisible = true;
                    menu.btnAssignedUsers.IsVisible = true;
                    menu.btnUnassignedGroups.IsVisible = true;
                    menu.btnUnassignedUsers.IsVisible = true;
                    break;
                
                // Completed and Cancelled keep only the assigned-users button, in a single
                // full-width column.
                case PlanStatus.Completed:
                case PlanStatus.Cancelled:
                    menu.grid.ColumnDefinitions = new ColumnDefinitionCollection
                        {new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}};
                    menu.grid.Children.Add(menu.btnAssignedUsers, 0, 0);
                    
                    menu.btnAssignedUsers.IsVisible = true;
                    menu.btnAssignedGroups.IsVisible = false;
                    menu.btnUnassignedGroups.IsVisible = false;
                    menu.btnUnassignedUsers.IsVisible = false;
                    break;
                
                // Active hides the assigned-groups button and lays out the other three in three
                // equal columns; assigned groups is not placed again here, only made invisible.
                case PlanStatus.Active:
                    menu.btnAssignedGroups.IsVisible = false;
                    menu.btnAssignedUsers.IsVisible = true;
                    menu.btnUnassignedGroups.IsVisible = true;
                    menu.btnUnassignedUsers.IsVisible = true;
                    
                    menu.grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}};
                    
                    menu.grid.Children.Add(menu.btnAssignedUsers, 0, 0);
                    menu.grid.Children.Add(menu.btnUnassignedUsers, 1, 0);
                    menu.grid.Children.Add(menu.btnUnassignedGroups, 2, 0);
                    break;
                // Any PlanStatus value outside the four handled cases throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void SelectedMenu_PropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Same equality guard as the plan-status callback, so a forced replay needs a null old
            // value.
            if (Equals(oldvalue, newvalue) || bindable == null)
                return;

            var menu = (ManageTaskUsersMenu)bindable;
            var selectedMenu = (UserMenu)newvalue;

            // Delegates to the click handler so that a selection set from code is highlighted the
            // same way as a tap; a value outside the four cases changes nothing.
            switch (selectedMenu)
            {
                case UserMenu.AssignedUsers:
                    // The handler writes back the value that is already stored, so the setter's
                    // equality check ends the re-entry here instead of looping.
                    menu.AssignedUsers_Clicked(null, null);
                    break;
                case UserMenu.UnassignedUsers:
                    menu.UnassignedUsers_Clicked(null, null);
                    break;
                case UserMenu.AssignedGroups:
                    menu.AssignedGroups_Clicked(null, null);
                    break;
                case UserMenu.UnassignedGroups:
                    menu.UnassignedGroups_Clicked(null, null);
                    break;
            }
        }

        public UserMenu SelectedMenu
        {
            get => (UserMenu)GetValue(SelectedMenuProperty);
            set
            {
                // This early return breaks the handler-to-property-to-handler cycle: once the
                // value is stored, the nested write from the change callback does nothing.
                if (SelectedMenu == value)
                    return;

                SetValue(SelectedMenuProperty, value);
                // Raises a change notification under this property's name through the caller-name
                // default.
                OnPropertyChanged();
            }
        }

        public PlanStatus PlanStatus
        {
            get => (PlanStatus)GetValue(PlanStatusProperty);
            set
            {
                if (PlanStatus == value)
                    return;

                SetValue(PlanStatusProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Read once per instance from the application resources, so the p_Gray key must exist
        /// before the control is created.
        /// </summary>
        readonly Color selectedColor = (Color)Application.Current.Resources["p_Gray"];
        readonly Color unselectedColor = Color.White;

        public ManageTaskUsersMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On a tap, storing the selection fires the change callback, which re-enters this handler;
        /// the inner pass sees an unchanged value and only recolors, then this outer pass recolors
        /// again with the same result.
        /// </summary>
        void AssignedUsers_Clicked(object sender, EventArgs e)
        {
            SelectedMenu = UserMenu.AssignedUsers;
            btnAssignedUsers.BackgroundColor = selectedColor;
            btnUnassignedUsers.BackgroundColor = unselectedColor;
            btnAssignedGroups.BackgroundColor = unselectedColor;
            btnUnassignedGroups.BackgroundColor = unselectedColor;
        }
        
        void UnassignedUsers_Clicked(object sender, EventArgs e)
        {
            SelectedMenu = UserMenu.UnassignedUsers;
            btnAssignedUsers.BackgroundColor = unselectedColor;
            btnUnassignedUsers.BackgroundColor = selectedColor;
            btnAssignedGroups.BackgroundColor = unselectedColor;
            btnUnassignedGroups.BackgroundColor = unselectedColor;
        }

        /// <summary>
        /// Unlike the other three handlers this one is public, so it can be called from outside the
        /// class; it behaves the same way.
        /// </summary>
        public void AssignedGroups_Clicked(object sender, EventArgs e)
        {
            SelectedMenu = UserMenu.AssignedGroups;
            btnAssignedUsers.BackgroundColor = unselectedColor;
            btnUnassignedUsers.BackgroundColor = unselectedColor;
            btnAssignedGroups.BackgroundColor = selectedColor;
            btnUnassignedGroups.BackgroundColor = unselectedColor;
        }

        void UnassignedGroups_Clicked(object sender, EventArgs e)
        {
            SelectedMenu = UserMenu.UnassignedGroups;
            btnAssignedUsers.BackgroundColor = unselectedColor;
            btnUnassignedUsers.BackgroundColor = unselectedColor;
            btnAssignedGroups.BackgroundColor = unselectedColor;
            btnUnassignedGroups.BackgroundColor = selectedColor;
        }

        /// <summary>
        /// Passing null old values forces both callbacks past their equality checks, so layout and
        /// highlight are applied to the current values, defaults included, each time the binding
        /// context changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            PlanStatus_PropertyChanged(this, null, PlanStatus);
            SelectedMenu_PropertyChanged(this, null, SelectedMenu);
        }
    }
}
