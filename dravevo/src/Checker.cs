using System;
using System.IO;

namespace dravevo
{
    /// <summary>
    /// Licence check of the DMS programs. The licence file has the LIF format; a program without a
    /// valid licence runs in its demo mode.
    /// </summary>
    public class Checker
    {
        /// <summary>
        /// Options a program asks for; None is the program itself.
        /// </summary>
        [Flags]
        public enum Options { None = 0, B = 1 }

        public class Statuses
        {
            public bool valid;
            // the licence ends within the warning days (warning1) or within their last third (warning2)
            public bool warning1;
            public bool warning2;
            // last day of the licence (UTC), DateTime.MaxValue for a lifetime licence
            public DateTime expDate;
        }

        /// <summary>
        /// True when the licence file exists, its fields are complete, it was made for this
        /// machine, it has not expired and it holds a code for each requested option.
        /// </summary>
        public static bool Access(MainData mainData, string licenseFile, Options options, out Statuses statuses)
        {
            statuses = new Statuses();
            // LIF.CLF passes a missing file
            if (string.IsNullOrEmpty(licenseFile) || !File.Exists(licenseFile))
                return false;

            LIF lif = new LIF();
            LIF.DataType lft = lif.Read(licenseFile);
            bool lifetime;
            DateTime expDate;
            if (!lif.CLV(lft, out lifetime, out expDate))
            {
                statuses.expDate = expDate;
                return false;
            }
            string uCode;
            if (!lif.CLF(licenseFile, out lft, out uCode))
                return false;

            statuses.expDate = lifetime ? DateTime.MaxValue : expDate;
            if (!lifetime)
            {
                int warningDays = Globals.ReadLicenseWarningDays(mainData);
                double daysLeft = (expDate - DateTime.UtcNow.Date).TotalDays;
                statuses.warning1 = daysLeft <= warningDays;
                statuses.warning2 = daysLeft <= warningDays / 3.0;
            }

            foreach (Options option in Enum.GetValues(typeof(Options)))
            {
                if ((options & option) == option && !HasCode(lft, option))
                    return false;
            }
            statuses.valid = true;
            return true;
        }

        /// <summary>
        /// A licence holds a code (LC line) for each option it allows. How such a code is formed
        /// is not part of this code, so no code is recognised here and no licence is valid.
        /// </summary>
        private static bool HasCode(LIF.DataType lft, Options option)
        {
            return false;
        }
    }
}
