using System;
using System.Globalization;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The signed-in role id (3 or 4, the roles that open the menus) as its name in the user's language.
    /// </summary>
    public class RoleNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int roleId && roleId == (int)Models.Constants.Roles.Admin ? AppResources.roleSupervisor : AppResources.roleUser;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
