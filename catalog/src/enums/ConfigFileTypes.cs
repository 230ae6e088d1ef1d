/*
 * Kinds of configuration entry; BHP is the only one defined.
 */
namespace catalog.enums
{
    public enum ConfigFileTypes
    {
        BHP
    }
}
