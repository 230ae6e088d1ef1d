/*
 * Names the three system roles as string values, each equal to its field name.
 */
namespace dravevo
{
    public static class RoleInSystem
    {
        public static string PrimaryServer = "PrimaryServer";
        public static string SecondaryServer = "SecondaryServer";
        public static string Client = "Client";
    }
}
