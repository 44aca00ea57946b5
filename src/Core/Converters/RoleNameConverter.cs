using System;
using System.Globalization;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A role id as the role's name in the user's language, as on the profile page.
    /// </summary>
    public class RoleNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value is int roleId ? roleId : 0)
            {
                case 1:
                    return AppResources.roleAdmin;
                case 2:
                    return AppResources.roleGloblalAdmin;
                case 4:
                    return AppResources.roleSupervisor;
                default:
                    return AppResources.roleUser;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
