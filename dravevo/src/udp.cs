/*
 * Declares only string constants: a prefix ending in a space, labels ending in ":" or ": " that
 * read as if a value follows, and two plain phrases.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace dravevo
{
    public class udp
    {
        public const String Prefix = "UDP@AM_dms ";
        public const String MyServerIp = "MyServerIp: ";
        public const String ProgramClosed = "Program closed";
        public const String CMStatus = "CMStatus:";
        public const String PrimaryServer = "PrimaryServer: ";
        public const String SecondaryServer = "SecondaryServer: ";
        public const String RunSecondCM = "RunSecondCM";

    }
}
