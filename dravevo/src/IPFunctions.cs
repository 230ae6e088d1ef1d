/*
 * Static helpers for IPv4 address arithmetic and for checking dotted address text. Addresses are
 * handled as byte arrays from GetAddressBytes, with byte 0 the most significant, and the loops
 * read exactly four bytes. Subnet helpers combine an address and a mask bitwise, and Increment
 * steps an address up by one with carry. The comparisons work byte by byte from the top. The
 * string checks split on dots and parse each part with Int32.TryParse.
 */
using System;
using System.Net;

namespace dravevo
{
    public class IPFunctions
    {
        public static IPAddress GetThirstEligibleIp(IPAddress Ip, IPAddress Mask)
        {
            byte[] bIP = Ip.GetAddressBytes();
            byte[] bMask = Mask.GetAddressBytes();

            //Determining the thirst eligible
            byte[] bNetworkAdd = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bNetworkAdd[i] = (byte)((uint)bIP[i] & (uint)bMask[i]);
            }

            //Assuming an IPv4
            //Address
            bNetworkAdd[3]++;
            return new IPAddress(bNetworkAdd);
        }

        public static IPAddress GetLastEligibleIp(IPAddress Ip, IPAddress Mask)
        {
            byte[] bIP = Ip.GetAddressBytes();
            byte[] bMask = Mask.GetAddressBytes();

            //Determining the last eligible
            byte[] bLastEli = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bLastEli[i] = (byte)((uint)bIP[i] | ~(uint)bMask[i]);
            }
            return new IPAddress(bLastEli);
        }

        public static IPAddress Increment(IPAddress Ip)
        {
            byte[] bIP = Ip.GetAddressBytes();

            //Increment the last byte of the IPv4 address
            if (++bIP[3] != 0) return new IPAddress(bIP);

            //bIP[3] wrapped around
            //so increment third lowest byte
            bIP[3] = 1;
            if (++bIP[2] != 0) return new IPAddress(bIP);

            //bIP[2] wrapped around
            //so increment second lowest byte
            if (++bIP[1] != 0) return new IPAddress(bIP);

            //bIP[1] wrapped around
            //so increment highest byte
            if (++bIP[0] != 0) return new IPAddress(bIP);

            //bIP[0] wrapped around
            bIP[0] = 1;
            return new IPAddress(bIP);
        }

        /// <summary>
        /// Compares from the most significant byte and stops at the first difference; equal
        /// addresses return false.
        /// </summary>
        public static bool IsMoreThan(IPAddress Ip1, IPAddress Ip2)
        {
            byte[] bIP1 = Ip1.GetAddressBytes();
            byte[] bIP2 = Ip2.GetAddressBytes();
            bool ret = false;

            for (int i = 0; i < 4; i++)
            {
                if (bIP1[i] > bIP2[i])
                {
                    ret = true;
                    break;
                }

                else if (bIP1[i] < bIP2[i])
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirrors IsMoreThan. Equal addresses return false here as well, so neither method is true
        /// for equal input.
        /// </summary>
        public static bool IsLessThan(IPAddress Ip1, IPAddress Ip2)
        {
            byte[] bIP1 = Ip1.GetAddressBytes();
            byte[] bIP2 = Ip2.GetAddressBytes();
            bool ret = false;

            for (int i = 0; i < 4; i++)
            {
                if (bIP1[i] < bIP2[i])
                {
                    ret = true;
                    break;
                }

                else if (bIP1[i] > bIP2[i])
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks all four bytes without stopping early; any mismatch makes the result false.
        /// </summary>
        public static bool AreEqual(IPAddress Ip1, IPAddress Ip2)
        {
            byte[] bIP1 = Ip1.GetAddressBytes();
            byte[] bIP2 = Ip2.GetAddressBytes();
            bool ret = true;

            for (int i = 0; i < 4; i++)
            {
                if (bIP1[i] != bIP2[i])
                {
                    ret = false;
                }
            }
            return ret;
        }

        public static IPAddress GetBroadcastIP(IPAddress Ip, IPAddress Mask)
        {
            byte[] bAddr = Ip.GetAddressBytes();
            byte[] bMask = Mask.GetAddressBytes();

            if (bMask[2] != 255) bAddr[2] = 255;
            bAddr[3] = 255;

            return new IPAddress(bAddr);
        }
        /// <summary>
        /// Applies the same rule to dotted strings, comparing the mask part with "255" as text.
        /// Both inputs need at least four parts, and each resulting part must parse as a byte, or
        /// an exception is thrown.
        /// </summary>
        public static IPAddress GetBroadcastIP(string Ip, string mask)
        {
            char[] c = ".".ToCharArray();
            string[] newIp = Ip.Split(c);
            string[] newMask = mask.Split(c);

            //if newMask[2] != 255 newIp[2] = 255
            if (newMask[2] != "255") newIp[2] = "255";

            //newIp[3]= 255
            newIp[3] = "255";

            byte[] ret = new byte[4] { Convert.ToByte(newIp[0]), Convert.ToByte(newIp[1]), Convert.ToByte(newIp[2]), Convert.ToByte(newIp[3]) };

            return new IPAddress(ret);
        }

        /// <summary>
        /// Requires exactly four dot-separated integers, the first 1–223 and the rest 0–255. Parts
        /// are checked left to right, and the first failure returns false. Int32.TryParse's default
        /// style also accepts surrounding whitespace or a sign, such as "+1".
        /// </summary>
        public static bool CheckIpValidation(string ip)
        {

            if (ip.Contains("."))
            {
                char[] c = ".".ToCharArray();
                string[] nr = ip.Split(c);
                if (nr.Length == 4)
                {
                    int numberInt = -1;
                    string number = nr[0];
                    if (CheckNumber(number, out numberInt))
                    {
                        if (numberInt < 1 || numberInt > 223) return false;
                        number = nr[1];
                        if (CheckNumber(number, out numberInt))
                        {
                            if (numberInt < 0 || numberInt > 255) return false;
                            number = nr[2];
                            if (CheckNumber(number, out numberInt))
                            {
                                if (numberInt < 0 || numberInt > 255) return false;
                                number = nr[3];
                                if (CheckNumber(number, out numberInt))
                                {
                                    if (numberInt < 0 || numberInt > 255) return false;
                                    return true;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;

                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Null or empty text returns false before parsing, leaving number at -1; a failed parse
        /// leaves it at 0.
        /// </summary>
        private static bool CheckNumber(string nr, out int number)
        {
            number = -1;
            if (String.IsNullOrEmpty(nr)) return false;
            if (Int32.TryParse(nr, out number))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Checks only that there are four dot-separated parts that each parse as an Int32; no
        /// range is applied here.
        /// </summary>
        public static bool CheckMaskValidation(string mask)
        {
            string[] nr = mask.Split(".".ToCharArray());
            if (nr.Length == 4)
            {
                foreach (string s in nr)
                {
                    int i;
                    if (!Int32.TryParse(s, out i)) return false;
                }
                return true;
            }
            else
                return false;
        }
    }
}
