using System;
using System.Security.Cryptography;
using System.Text;

namespace dravevo
{
    /// <summary>
    /// Machine code of the licence files (LIF) and the reader of the old encrypted dms.cfg.
    /// </summary>
    public class Cryptor
    {
        /// <summary>
        /// The old configuration file is encrypted; it is not decrypted here, so reading it fails
        /// (SaveLoadMainData.ParseData then gives no settings).
        /// </summary>
        public string Decrypt(string encryptedMess)
        {
            throw new NotSupportedException("The old encrypted configuration file (dms.cfg) cannot be read.");
        }

        /// <summary>
        /// Code of this machine: a hash of its BIOS, CPU, board and USB controller ids. "" when no
        /// id can be read, which matches no licence.
        /// </summary>
        public string GetUCode()
        {
            string ids;
            try
            {
                ReadHardware hardware = new ReadHardware();
                ids = hardware.gdn() + hardware.gpn() + hardware.gmn() + hardware.gun();
            }
            catch
            {
                // no WMI or no message box (ReadHardware's own error path) on this system
                ids = "";
            }
            if (string.IsNullOrWhiteSpace(ids))
                return "";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ids));
                return BitConverter.ToString(hash, 0, 10).Replace("-", "");
            }
        }
    }
}
