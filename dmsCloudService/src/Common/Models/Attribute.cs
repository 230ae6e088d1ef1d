/*
 * Declares an empty model class with no members or behaviour.
 */
namespace dmsCloudService.Common.Models
{
    public class Attribute
    {
    }
}
