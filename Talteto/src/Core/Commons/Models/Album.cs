/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace Talteto.Core.Commons.Models
{
    public class Album
    {
        public Album()
        {

        }
    }
}
