/*
 * Reads, writes and checks a plain-text license file made of prefixed lines. Create builds a demo
 * record and SaveFile writes it to both a config path and a license path, while Update rewrites
 * only the config path. Read turns a file back into a DataType by matching each line's prefix, and
 * CLF uses it to check required fields and compare the stored UC value with the one Cryptor
 * computes. TryGetEndDates and CLV then read the WDate and EDate strings as ddMMyyyy dates, so the
 * prefixes and formats used for writing and reading must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Class for the opeartions of the license file
    /// The Licence file has 3 parts
    ///     1. Header
    ///         The user specific information
    ///     2. License codes
    ///     3. Trailer
    /// </summary>
    public class LIF
    {
        /// <summary>
        /// Line prefixes shared by SaveFile, which prepends them, and Read, which matches them with
        /// StartsWith and strips them, so changing one here changes both sides together.
        /// </summary>
        private const string COMPANY = "Company: ";
        private const string USERNAME = "Name: ";
        private const string LICENSE = "License: ";
        private const string STIME = "ST: ";
        private const string UCODE = "UC: ";
        private const string WEDATE = "ED: ";
        private const string LCODE = "LC: ";        
        /// <summary>
        /// Fourteen-character timestamp used only for STime, which is written in UTC by Create and
        /// never parsed back in this class.
        /// </summary>
        private const string DATETIMEFORMAT = "HHmmssddMMyyyy";
        /// <summary>
        /// Eight-digit day-month-year form used for WDate and EDate when parsing and by
        /// ConvertDateToLFDate when producing them.
        /// </summary>
        private const string DATEFORMAT = "ddMMyyyy";

        /// <summary>
        /// Data for the license file
        /// </summary>
        public class DataType
        {            
            public string Company { get; set; }
            public string Username { get; set; }
            public string LC { get; set; }
            public string STime { get; set; }
            public string UCode { get; set; }
            public string WDate { get; set; }
            /// <summary>
            /// CLV treats an empty EDate as a lifetime license; TryGetEndDates treats "-" in either
            /// date as having no dates.
            /// </summary>
            public string EDate { get; set; }
            public List<string> LCodes { get; set; }

            /// <summary>
            /// LCodes starts as an empty list so Read can add to it and SaveFile can enumerate it
            /// without null checks.
            /// </summary>
            public DataType()
            {
                LCodes = new List<string>();
            }
        }        

        /// <summary>
        /// Reads the license file
        /// </summary>
        /// <param name="slf">Source License Path</param>
        /// <returns></returns>
        public DataType Read(string slf) //Source License file
        {
            // Returned in every case, even after an exception, so the result is never null but may
            // hold only the fields read before the failure.
            DataType lft = new DataType();
            try
            {
                using (StreamReader file = new StreamReader(slf))
                {
                    string ln;

                    // Blank lines and lines with unknown prefixes are skipped; a repeated header
                    // prefix overwrites the earlier value, while LC lines accumulate in file
                    // order.
                    while ((ln = file.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(ln) == false)
                        {
                            if (ln.StartsWith(COMPANY)) 
                            {
                                if (ln.Length > COMPANY.Length) lft.Company = ln.Remove(0, COMPANY.Length);                                
                            }
                            else if (ln.StartsWith(USERNAME)) 
                            {
                                if (ln.Length > USERNAME.Length) lft.Username = ln.Remove(0, USERNAME.Length);                                
                            }
                            else if (ln.StartsWith(LICENSE)) 
                            {
                                if (ln.Length > USERNAME.Length) lft.LC = ln.Remove(0, LICENSE.Length);
                            }
                            else if (ln.StartsWith(STIME))
                            {
                                //HHmmssddMMyyyy
                                if (ln.Length > STIME.Length)
                                {
                                    // Stored as raw text; CLF only checks that it is not blank.
                                    lft.STime = ln.Remove(0, STIME.Length);
                                }
                                else
                                {
                                    // An ST line with nothing after the prefix ends reading: codes
                                    // gathered so far are dropped and later lines are never read,
                                    // though earlier header fields stay set.
                                    lft.LCodes.Clear();
                                    return lft;
                                }
                            }
                            else if (ln.StartsWith(WEDATE))
                            {
                                // SaveFile writes WDate and EDate with no separator, so exactly
                                // sixteen characters after "ED: " are split as the first eight for
                                // WDate and the last eight for EDate.
                                if (ln.Length == WEDATE.Length + 16)
                                {
                                    string dtString = ln.Remove(0, WEDATE.Length);
                                    lft.WDate = dtString.Remove(8); 
                                    lft.EDate = dtString.Remove(0, 8);
                                }
                                else if (ln.Length > WEDATE.Length)
                                {
                                    // Any other non-empty length is kept whole as WDate with EDate
                                    // empty, which is how a line holding only an eight-digit WDate
                                    // reads back.
                                    string dtString = ln.Remove(0, WEDATE.Length);
                                    lft.WDate = dtString; 
                                    lft.EDate = "";
                                }
                                else 
                                {
                                    lft.LCodes.Clear();
                                    return lft;
                                }
                            }
                            else if (ln.StartsWith(UCODE))
                            {
                                if (ln.Length > UCODE.Length) lft.UCode = ln.Remove(0, UCODE.Length); else
                                {
                                    lft.LCodes.Clear();
                                    return lft;
                                }
                            }
                            else if (ln.StartsWith(LCODE)) 
                            {
                                // Each non-empty LC line adds one code; empty ones are ignored
                                // rather than ending the read.
                                if (ln.Length > LCODE.Length) lft.LCodes.Add(ln.Remove(0, LCODE.Length)); 
                            }
                        }
                    }
                }
            }
            catch { }
            return lft;
        }

        /// <summary>
        /// Save the license information into files
        /// </summary>
        /// <param name="cfgFilepath">Path to create config filepath (emul.cfg)</param>
        /// <param name="dlf">Path to destination license filepath</param>
        /// <param name="company"></param>
        /// <param name="username"></param>
        public void Create(string cfgFilepath, string dlf, string company, string username)
        {
            DataType lft = new DataType();
            lft.Company = company;
            lft.Username = username;
            lft.LC = "DEMO MODE";
            // Invariant culture keeps the digits in the fixed HHmmssddMMyyyy layout whatever the
            // machine's regional settings.
            lft.STime = DateTime.UtcNow.ToString(DATETIMEFORMAT, CultureInfo.InvariantCulture);
            // Placeholders that TryGetEndDates recognises as meaning no dates are set.
            lft.WDate = "-";
            lft.EDate = "-";
            Cryptor crypt = new Cryptor();
            // Stored so CLF can later compare it with the value Cryptor computes on the machine
            // doing the check.
            lft.UCode = crypt.GetUCode();

            SaveFile(lft, cfgFilepath, dlf);
        }

        /// <summary>
        /// Updates the license file
        /// </summary>
        /// <param name="lft"></param>
        /// <param name="cfgFilepath">Filepath of the emul.cfg</param>
        public void Update(DataType lft, string cfgFilepath)
        {
            // An empty destination makes SaveFile skip the license path, so only the config file
            // is rewritten.
            SaveFile(lft, cfgFilepath, "");
        }

        /// <summary>
        /// Gets the Work and End date from License Class
        /// </summary>
        /// <param name="lft"></param>
        /// <param name="wDate"></param>
        /// <param name="eDate"></param>
        /// <returns></returns>
        public bool TryGetEndDates(DataType lft, out DateTime wDate, out DateTime eDate)
        {
            // Placeholders to satisfy the out parameters; when TryParseExact fails it sets its out
            // value to DateTime.MinValue, so callers should use these only after a true result.
            wDate = DateTime.Now;
            eDate = DateTime.Now;
            if (lft.EDate == "-" || lft.WDate == "-")
            {
                return false;
            }
            // EDate is parsed first, so an empty or malformed EDate returns false before WDate is
            // looked at.
            if (!DateTime.TryParseExact(lft.EDate, DATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out eDate))
            {
                return false;
            }
            if (!DateTime.TryParseExact(lft.WDate, DATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out wDate))
            {
                return false;
            }
            return true;
        }

        public string ConvertDateToLFDate(DateTime dateTime)
        {
            // Gives the eight-digit form that Read and the date checks expect, so a WDate and
            // EDate produced here round-trip through the sixteen-character ED line.
            var wDatestr = dateTime.ToString(DATEFORMAT, CultureInfo.InvariantCulture);
            return wDatestr;
        }

        /// <summary>
        /// Save the license to two pass
        /// 1. destination proper path
        /// 2. emul.cfg - current file
        /// </summary>
        /// <param name="lft"></param>
        /// <param name="cfgFilepath">Set filepath to create the cfg path</param>
        /// <param name="dstLicenseFilepath">Set empty "" to not create lic</param>
        private void SaveFile(DataType lft, string cfgFilepath, string dstLicenseFilepath)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Header lines are written in the fixed order Company, Name, License, ST, UC, ED,
                // with all LC lines after them; a null field is written as the bare prefix.
                sb.AppendLine(COMPANY + lft.Company);
                sb.AppendLine(USERNAME + lft.Username);
                sb.AppendLine(LICENSE + lft.LC);
                sb.AppendLine(STIME + lft.STime);
                sb.AppendLine(UCODE + lft.UCode);
                sb.AppendLine(WEDATE + lft.WDate + lft.EDate);

                foreach (string lcode in lft.LCodes)
                {
                    sb.AppendLine(LCODE + lcode);
                }

                // Both files receive the same text as UTF-16 with a byte order mark, which
                // StreamReader in Read detects by default.
                if (string.IsNullOrWhiteSpace(cfgFilepath) == false) File.WriteAllText(cfgFilepath, sb.ToString(), Encoding.Unicode);
                if (string.IsNullOrWhiteSpace(dstLicenseFilepath) == false) File.WriteAllText(dstLicenseFilepath, sb.ToString(), Encoding.Unicode);
            }
            catch (Exception ex)
            {
                // Failures are reported to the user and not rethrown, so Create and Update return
                // normally even when nothing was written.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Check Lifetime or Valid
        /// </summary>
        /// <param name="lft"></param>
        /// <param name="isLifetimeLicense"></param>
        /// <param name="expDate">Returns UTC Date</param>
        /// <returns></returns>
        public bool CLV(DataType lft, out bool isLifetimeLicense, out DateTime expDate)
        {
            isLifetimeLicense = false;
            expDate = default(DateTime);
            // Only an empty EDate counts as lifetime; expDate stays default in that case.
            if (lft.EDate == "")
            {
                isLifetimeLicense = true;
                return true;
            }
            if (DateTime.TryParseExact(lft.EDate, DATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out expDate))
            {
                // The parsed date is midnight at the start of the end day, so adding one day keeps
                // the license valid through that whole day; for an EDate of day D it passes while
                // UtcNow is before midnight starting D plus one.
                if (DateTime.UtcNow < expDate.AddDays(1.0)) return true;
            }
            return false;
        }

        /// <summary>
        /// Check license file validity
        /// </summary>
        /// <param name="srcLicenseFilepath"></param>
        /// <param name="lft"></param>
        /// <param name="uCode"></param>
        /// <returns></returns>
        public bool CLF(string srcLicenseFilepath, out DataType lft, out string uCode)
        {
            uCode = "";
            lft = null;
            if (File.Exists(srcLicenseFilepath))
            {
                // Read never returns null, so the field checks below can dereference lft directly.
                lft = Read(srcLicenseFilepath);
                if (string.IsNullOrWhiteSpace(lft.STime)) return false;
                if (string.IsNullOrWhiteSpace(lft.UCode)) return false;
                if (string.IsNullOrWhiteSpace(lft.WDate)) return false;
                Cryptor crypt = new Cryptor();
                // uCode is handed back to the caller even when it differs from the stored value,
                // but stays empty when an earlier required-field check fails.
                uCode = crypt.GetUCode();
                if (lft.UCode != uCode)
                {
                    return false;
                }
            }
            return true;
        }

    }
}
