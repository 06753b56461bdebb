// Stand-in for the maker's AbRegistration library (not served by any registry): its sign-in service.
// The service cannot be had, so this is a plain stand-in: nobody signs in, and nothing is shown.
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using AbCommons.Models;
using AbRegistration.Model.DataTransferObjects;

namespace AbRegistration.Model.DataTransferObjects
{
    public class User
    {
        public string Email { get; set; }

        public string AbUserId { get; set; }
    }
}

namespace AbRegistration.Model.Api
{
    public static class RegistrationApi
    {
        /// <summary>The signed-in user: always the empty user.</summary>
        public static User GetUser() => new User { Email = string.Empty, AbUserId = string.Empty };
    }
}

namespace AbRegistration.ViewModel
{
    public static class RegistrationHelper
    {
        /// <summary>Registers the program for its user; completes with true (go on) and shows nothing.</summary>
        public static Task<bool> RegisterProgram(AppInformation appInformation, CultureInfo culture, Window owner = null,
            bool liteRegistration = false)
        {
            return Task.FromResult(true);
        }
    }
}

namespace AbRegistration.Singleton
{
    /// <summary>The MP3 and FLAC converters import this namespace but use nothing of it; a namespace needs a type.</summary>
    internal static class NamespaceHolder
    {
    }
}

namespace AbRegistration
{
    public static class AbRegistrationFacade
    {
        public static string GetUserEmail() => Model.Api.RegistrationApi.GetUser().Email;
    }
}
