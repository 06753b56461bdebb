// Stand-in for the maker's AbCommons library (not served by any registry): the application's identity.
namespace AbCommons.Models
{
    /// <summary>
    /// Filled from the string settings of a program's Properties/Settings.Designer.cs, property by name.
    /// </summary>
    public class AppInformation
    {
        public string AppName { get; set; }
        public string Version { get; set; }
        public string Year { get; set; }
        public string Affiliate { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string AppId { get; set; }
        public string TermsUrl { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public string ContactUrl { get; set; }
        public string PromoTag { get; set; }
        public AppFeatures Features { get; set; } = new AppFeatures();
    }

    /// <summary>Feature flags a program sets for its build.</summary>
    public class AppFeatures
    {
        public bool LiteRegistration { get; set; }
        public bool Advertisements { get; set; }
        public bool TipScreen { get; set; }
        public bool Expires { get; set; }
    }
}
