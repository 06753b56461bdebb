// Stand-in for the maker's AbApi library (not served by any registry): the parameters of a call.
using System.Collections.Specialized;

namespace AbApi.Models
{
    /// <summary>The request parameters plus the user's id and e-mail ("UserId", "Email").</summary>
    public class AbApiRequestSettings
    {
        public AbApiRequestSettings(NameValueCollection defaultRequestParameters, string userId, string email)
        {
            Parameters = new NameValueCollection(defaultRequestParameters ?? new NameValueCollection())
            {
                ["UserId"] = userId,
                ["Email"] = email
            };
            UserId = userId;
            Email = email;
        }

        public NameValueCollection Parameters { get; }

        public string UserId { get; }

        public string Email { get; }
    }
}
