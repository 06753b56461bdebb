/*
 * Wraps a User as request settings: its AbUserId and Email go to the base constructor with the
 * default parameters, and both inputs are kept in private fields.
 */
using AbApi.Models;
using AbRegistration.Model.DataTransferObjects;
using System.Collections.Specialized;

namespace Talteto.Gui
{
    internal class TaltetoRequestSettings : AbApiRequestSettings
    {
        private NameValueCollection defaultRequestParameters;
        private User user;

        /// <summary>
        /// A null user throws NullReferenceException here, because AbUserId is read for the base
        /// call.
        /// </summary>
        public TaltetoRequestSettings(NameValueCollection defaultRequestParameters, User user)
            : base(defaultRequestParameters, user.AbUserId, user.Email)
        {
            this.defaultRequestParameters = defaultRequestParameters;
            this.user = user;
        }
    }
}
