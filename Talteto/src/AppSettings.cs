/*
 * Declares an application settings type that adds nothing to BaseSettings.
 */
using AbCommons.Models;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Talteto
{
    public class AppSettings : BaseSettings
    {
    }
}
