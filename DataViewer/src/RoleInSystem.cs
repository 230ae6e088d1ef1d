/*
 * Three roles an instance can take: primary server, secondary server or client.
 */
namespace DataViewer
{
    public enum RoleInSystem
    {
        PrimaryServer,
        SecondaryServer,
        Client
    }
}
