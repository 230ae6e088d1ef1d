/*
 * A reference: display name plus the id it points to.
 */
namespace catalog.dto
{
    public class RefValue
    {
        public string? Name { get; set; }
        public string? RefId { get; set; }
    }
}
