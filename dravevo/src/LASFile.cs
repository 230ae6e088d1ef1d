/*
 * Parses a LAS well-log text file into an ordered list of sections, then derives channel and
 * property lists from them. ReadFile first calls CheckFileVersion, which requires that, skipping
 * '#' lines, the file opens with a '~V' header followed by VERS and WRAP lines. ReadFile then
 * reads the whole file again, opening a new section at each '~' line, attaching '#' lines to the
 * latest section and handing every other line to TryParseLine with that section's type. The
 * sections list, wrap flag and first-record line number are shared state that ReadFile fills, so
 * GetFileInformationForDMS and GetPropertiesForDMS only give results after ReadFile has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace dravevo
{
    /// <summary>
    /// Holds the parse result of one file; every public query reads the sections list that ReadFile
    /// fills.
    /// </summary>
    public class LASFile
    {
        /// <summary>
        /// Input file path
        /// </summary>
        public string filepath;
        /// <summary>
        /// Info in input file
        /// </summary>
        private double fileVersion;
        /// <summary>
        /// Property in input file
        /// </summary>
        private double FileVersion => fileVersion;
        /// <summary>
        /// Filled in file order by ReadFile, one entry per '~' header line, so repeated headers
        /// produce repeated sections of the same type.
        /// </summary>
        private List<SectionType> sections = new List<SectionType>();
        /// <summary>
        /// List of all sections in LAS file
        /// </summary>
        public List<SectionType> Sections => sections;
        /// <summary>
        /// ReadFile passes this field as CheckFileVersion's out argument, so it holds the WRAP
        /// result once that call returns; TryParseLine reads this field when splitting data rows.
        /// </summary>
        private bool wrap = false;
        /// <summary>
        /// Becomes true only when ReadFile reaches its end without an exception; lines that could
        /// not be parsed do not keep it false.
        /// </summary>
        public bool isValid = false;
        /// <summary>
        /// Indicator if LAS file is fully read and no problems has been encountered during reading.
        /// </summary>
        public bool IsValid => isValid;
        /// <summary>
        /// 1-based line number, counting comment and blank lines, of the last '~A' header seen;
        /// stays -1 when the file has none.
        /// </summary>
        private int firstRecordLineNumber = -1;
        /// <summary>
        /// Indicator if LAS file is wrapped - data are written in several lines instead of one. They are not implemented in present version
        /// </summary>
        public bool Wrap => wrap;
        /// <summary>
        /// Indicator if FirstRecordLineNumber in LAS file
        /// </summary>
        public int FirstRecordLineNumber => firstRecordLineNumber;

        /// <summary>
        /// Possible values of SectionType
        /// </summary>
        public enum SectionTypes
        {
            VersionInformation,
            WellInformation,
            CurveInformation,
            ParameterInformation,
            /// <summary>
            /// Lines in an Other section are parsed as raw strings, and ReadFile does not store
            /// them.
            /// </summary>
            Other,
            /// <summary>
            /// The only type whose lines go to DataLines; every other type uses InformationLines.
            /// </summary>
            ASCIILogData,
            /// <summary>
            /// Used for any '~' header whose next character is not V, W, C, P, O or A; the match is
            /// case-sensitive.
            /// </summary>
            Unknown
        }

        public enum DataTypes
        {
            Date,
            Time,
            Value
        }

        /// <summary>
        /// Section information
        /// </summary>
        public class SectionType
        {
            /// <summary>
            /// Type of section
            /// </summary>
            public SectionTypes type;
            /// <summary>
            /// Lines in section, if section is of Ascii type.
            /// </summary>
            public List<string[]> DataLines { get; set; }
            /// <summary>
            /// Lines in section, if section is not of Ascii type.
            /// </summary>
            public List<InformationLineType> InformationLines { get; set; }
            /// <summary>
            /// Comments added in each section
            /// </summary>
            public List<string> Comments { get; set; }

            /// <summary>
            /// Constructor of section type object
            /// </summary>
            public SectionType(SectionTypes type)
            {
                this.type = type;
                // Only one of the two line lists is created and the other stays null, so callers
                // must choose the list by type.
                if (type == SectionTypes.ASCIILogData)
                    DataLines = new List<string[]>();
                else
                    InformationLines = new List<InformationLineType>();
                Comments = new List<string>();
            }
        }
        /// <summary>
        /// Information line information
        /// </summary>
        public class InformationLineType
        {
            /// <summary>
            /// Name of information
            /// </summary>
            public string Mnemonic { get; set; }
            /// <summary>
            /// Unit of information
            /// </summary>
            public string Unit { get; set; }
            /// <summary>
            /// Value of the parameter
            /// </summary>
            public string Data { get; set; }
            /// <summary>
            /// Brief description of the parameter inside LAS file
            /// </summary>
            public string Description { get; set; }
        }
        /// <summary>
        /// Name/value pair that GetPropertiesForDMS builds from a well or parameter line.
        /// </summary>
        public class PropertyType
        {
            /// <summary>
            /// The source line's description, with spaces trimmed and listed punctuation replaced
            /// by underscores.
            /// </summary>
            public string Name { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// GetPropertiesForDMS sets this to true for every property it returns.
            /// </summary>
            public bool ToSave { get; set; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public LASFile()
        {

        }
        /// <summary>
        /// Extracts information of section type, fileversion and wrap 
        /// </summary>
        public bool CheckFileVersion(string filepath, out double fileVersion, out bool wrap, out string errorMsg)
        {
            // Returns true only when, ignoring '#' lines, the file opens with '~V', then a VERS
            // line, then a WRAP line whose value is 'no' in any letter case, in exactly that
            // order.
            fileVersion = -1;
            wrap = false;
            errorMsg = "";
            var line = "";
            try
            {
                // Each comment-skipping read below dereferences ReadLine's result, so a file that
                // ends before the expected line throws and lands in the catch, which returns
                // false.
                using (var sr = new System.IO.StreamReader(filepath))
                {
                    while ((line = sr.ReadLine()).StartsWith("#")) ;
                    // Blank lines are not skipped, so an empty first line fails this check just as
                    // a different header would.
                    if (string.IsNullOrWhiteSpace(line) || !line.StartsWith("~V"))
                    {
                        errorMsg = "File doesn't start with '~V'!";
                        return false;
                    }
                    else
                    {
                        while ((line = sr.ReadLine()).StartsWith("#")) ;
                        // If the second line is not VERS or does not parse, fileVersion stays -1
                        // and checking continues with the next line as WRAP.
                        if (TryParseLine(line, SectionTypes.VersionInformation, out object type))
                        {
                            InformationLineType info = (type as InformationLineType);
                            if (info.Mnemonic == "VERS")
                            {
                                if (!ConvertDouble.TryConvertToDouble(info.Data, out fileVersion))
                                {
                                    errorMsg = $"Cannot concert version number: '{info.Data}'!";
                                    return false;
                                }                                
                            }
                        }
                        while ((line = sr.ReadLine()).StartsWith("#")) ;
                        if (TryParseLine(line, SectionTypes.VersionInformation, out object wrapL))
                        {
                            InformationLineType info = (wrapL as InformationLineType);
                            // A third line with another mnemonic, or without the 'unit data :
                            // description' shape, falls through to the final return false.
                            if (info.Mnemonic == "WRAP")
                            {
                                if (info.Data.ToLower() == "yes")
                                {
                                    errorMsg = "Parsing wrapped data format not implemented!";
                                    // The caller still receives wrap = true together with the
                                    // failure.
                                    wrap = true;
                                    return false;
                                }
                                else if (info.Data.ToLower() == "no")
                                {
                                    wrap = false;
                                    return true;
                                }
                                else
                                {
                                    errorMsg = $"Cannot convert wrap option: '{info.Data}'!";
                                    return false;
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // line holds the last text read, or null, which concatenates as empty, when the
                // file ended early.
                errorMsg = line+Environment.NewLine + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Parses string into information or data line, depends on type of section
        /// </summary>
        private bool TryParseLine(string inputLine, SectionTypes sectionType, out object outputLine)
        {
            // Returns an InformationLineType for the four information section types, a string[]
            // for log data and the raw string otherwise; it returns false only when an information
            // line has no colon after the unit or an exception occurs.
            try
            {
                switch (sectionType)
                {
                    case SectionTypes.VersionInformation:
                    case SectionTypes.WellInformation:
                    case SectionTypes.CurveInformation:
                    case SectionTypes.ParameterInformation:
                        InformationLineType info = new InformationLineType();
                        outputLine = info;
                        // curInd walks the line once: the mnemonic runs up to the first '.', and
                        // the unit runs from just after that dot to the next space.
                        int curInd = 0;
                        info.Mnemonic = "";
                        while (curInd < inputLine.Length)
                        {
                            if (inputLine[curInd] == '.')
                            {
                                curInd++;
                                break;                                
                            }
                            info.Mnemonic += inputLine[curInd].ToString();
                            curInd++;                            
                        }
                        // For 'STRT.M   1670.0000 : START DEPTH' the mnemonic is 'STRT', the unit
                        // is 'M', and curInd ends at 7, just past the space after the unit.
                        info.Mnemonic = RemoveSpaces(info.Mnemonic);
                        // The unit is not trimmed and is empty when a space directly follows the
                        // dot; a line with no dot uses the whole line as mnemonic and leaves
                        // curInd at the end, so it fails the colon test below.
                        info.Unit = "";
                        while (curInd < inputLine.Length)
                        {
                            if (inputLine[curInd] == ' ')
                            {
                                curInd++;
                                break;
                            }
                            info.Unit += inputLine[curInd].ToString();
                            curInd++;
                        }
                        // The last colon is the separator, so data may itself contain colons, such
                        // as a time value; the colon must lie after curInd or the line is
                        // rejected.
                        var colonInd = inputLine.LastIndexOf(":");
                        if (colonInd != -1 && colonInd > curInd)
                        {
                            // Data is the trimmed text between curInd and the colon; in the
                            // example above that is indices 7 to 18, giving '1670.0000', and the
                            // description after the colon trims to 'START DEPTH'.
                            info.Data = RemoveSpaces(inputLine.Remove(colonInd,inputLine.Length- colonInd).Remove(0,curInd));
                            info.Description = RemoveSpaces(inputLine.Remove(0, colonInd + 1));
                        }
                        else
                            return false;
                        break;
                    case SectionTypes.ASCIILogData:
                        if (!wrap)
                        {
                            // Runs of spaces are collapsed and leading and trailing spaces removed
                            // before splitting on single spaces. Tabs are not treated as
                            // separators.
                            while (inputLine.StartsWith(" "))
                                inputLine = inputLine.Remove(0, 1);
                            while (inputLine.Contains("  "))
                                inputLine = inputLine.Replace("  ", " ");
                            while (inputLine.EndsWith(" "))
                                inputLine = inputLine.Remove(inputLine.Length-1,1);
                            // A blank row yields a one-element array holding an empty string
                            // rather than an empty array.
                            string[] splinput = inputLine.Split(" ".ToArray());
                            outputLine = splinput;
                        }
                        else
                        {
                            outputLine = new string[1] { inputLine };
                        }
                        break;
                    // Other and Unknown sections get the raw line back unchanged.
                    case SectionTypes.Unknown:
                        outputLine = inputLine;
                        break;
                    default:
                        outputLine = inputLine;                        
                        break;
                }
                return true;
            }
            catch
            {
                outputLine = null;
                return false;
            }  
        }
        /// <summary>
        /// Removes spaces at the beginning and at the end of string
        /// </summary>
        private string RemoveSpaces(string str)
        {
            // Trims only the space character, not tabs; an empty or all-space string returns
            // empty, and '  ab ' becomes 'ab'.
            string tmp = str;
            if (tmp.Length == 0)
                return "";
            var n = 0;
            while (tmp[n] == ' ')
            {
                n++;
                if (n == tmp.Length)
                    return "";
            }
            if (n > 0)
                tmp = tmp.Remove(0, n);
            if (tmp.Length == 0)
                return "";
            // After the front trim, tmp is non-empty and starts with a non-space, so the backward
            // scan stops at index 0 at the latest and cannot run off the string.
            var m = tmp.Length - 1;
            n = 0;
            while (tmp[m] == ' ')
            {
                n++;
                m--;
            }
            if (n>0)
                tmp = tmp.Remove(m + 1, n);
            return tmp;            
        }
        /// <summary>
        /// Reads file into sections
        /// </summary>
        public bool ReadFile(string filepath, out string errorMsg)
        {
            // sections is cleared here, so calling ReadFile twice on one object keeps only the
            // second file's sections and first record line.
            sections.Clear();
            // The file is opened twice, once by CheckFileVersion and again below from the first
            // line, so the header lines are also parsed into the ~V section.
            firstRecordLineNumber = -1;
            isValid = false;
            errorMsg = "";
            this.filepath = filepath;
            string str = "";
            // The out arguments are this object's own fields, so fileVersion and wrap are updated
            // even when the check fails.
            if (!CheckFileVersion(filepath, out fileVersion, out wrap, out str))
            {
                errorMsg = "Cannot read file version!"+Environment.NewLine+str;
                return false;
            }
            var line = "";
            try
            {
                int lineCount = 0;
                using (var sr = new System.IO.StreamReader(filepath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        lineCount++;
                        // Comment lines that come before the first header have no section to
                        // attach to and are dropped.
                        if (line.StartsWith("#"))
                        {
                            if (sections.Count > 0)
                            {
                                var sec = sections.Last();
                                sec.Comments.Add(line);                                
                            }
                        }                            
                        else
                        {
                            // Headers are recognised by their second character only,
                            // case-sensitive, so '~Well' and '~W' both open a well section; the
                            // rest of the header line is ignored.
                            if (line.StartsWith("~"))
                            {
                                if (line.StartsWith("~V"))
                                    sections.Add(new SectionType(SectionTypes.VersionInformation));
                                else if (line.StartsWith("~W"))
                                    sections.Add(new SectionType(SectionTypes.WellInformation));
                                else if (line.StartsWith("~C"))
                                    sections.Add(new SectionType(SectionTypes.CurveInformation));
                                else if (line.StartsWith("~P"))
                                    sections.Add(new SectionType(SectionTypes.ParameterInformation));
                                else if (line.StartsWith("~O"))
                                    sections.Add(new SectionType(SectionTypes.Other));
                                else if (line.StartsWith("~A"))
                                {
                                    sections.Add(new SectionType(SectionTypes.ASCIILogData));
                                    firstRecordLineNumber = lineCount;
                                }
                                else
                                    sections.Add(new SectionType(SectionTypes.Unknown));
                            }  // go to next section, if exists
                            else
                            {
                                if (sections.Count == 0)
                                {
                                    errorMsg += "Unexpected line: " + line+ "'"+Environment.NewLine;
                                }
                                // With no section yet, Last() throws after the message is
                                // appended, so the catch returns false carrying both messages.
                                var section = sections.Last();
                                if (TryParseLine(line, section.type, out object res))
                                {
                                    // Parsed lines of an Other section are not stored anywhere.
                                    if (section.type == SectionTypes.ASCIILogData)
                                        section.DataLines.Add(res as string[]);
                                    else if (section.type!=SectionTypes.Other)
                                        section.InformationLines.Add(res as InformationLineType);
                                }
                                else
                                {
                                    // An unparsable line is reported but skipped, so ReadFile can
                                    // still return true with a non-empty errorMsg.
                                    errorMsg += "Cannot parse line: '" + line + "'" + Environment.NewLine;
                                    continue;
                                }
                            }
                        }                            
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the full read leaves isValid false.
                errorMsg += line+": "+ex.Message+Environment.NewLine;
                return false;
            }
            isValid = true;
            return true;
        }
        /// <summary>
        /// Returns channel list and date-time format of the file.
        /// </summary>
        public bool GetFileInformationForDMS(out List<ChannelListType> channels, out string dateTimeFormat, out string errorMsg)
        {
            // Uses the first curve section and the first data section; curve line i is matched to
            // column i of the first data row, so the formats are detected from that row alone.
            channels = new List<ChannelListType>();
            dateTimeFormat = "";
            errorMsg = "";
            int curveSection = sections.FindIndex(x => x.type == SectionTypes.CurveInformation);
            if (curveSection == -1)
            {
                errorMsg = "Curve information section doesn't exist!";
                return false;
            }
            int dataSection = sections.FindIndex(x => x.type == SectionTypes.ASCIILogData);
            if (dataSection == -1)
            {
                errorMsg = "Data section doesn't exist!";
                return false;
            }
            else if (sections[dataSection].DataLines.Count==0)
            {
                errorMsg = "No data lines in file!";
                return false;
            }
            for (int lineNum = 0; lineNum < sections[curveSection].InformationLines.Count; lineNum++)
            {
                // A DATE curve only adds its detected format to dateTimeFormat and gets no channel
                // of its own.
                if (sections[curveSection].InformationLines[lineNum].Mnemonic == "DATE")
                {
                    // A curve index past the end of the first row adds nothing, while an
                    // unrecognised value adds an empty format plus a space.
                    if (lineNum < sections[dataSection].DataLines[0].Length)
                        dateTimeFormat += $@"{ParseDate(sections[dataSection].DataLines[0][lineNum])} ";
                }
                else if (sections[curveSection].InformationLines[lineNum].Mnemonic == "TIME")
                {
                    if (lineNum < sections[dataSection].DataLines[0].Length)
                        dateTimeFormat += $@"{ParseTime(sections[dataSection].DataLines[0][lineNum])} ";
                    // TIME emits one combined 'DateTime' channel whose unit is the format text
                    // gathered so far, so a DATE curve listed after TIME is left out of it. For
                    // curves DEPT, DATE, TIME with first-row values in yyyy-MM-dd and HH:mm:ss
                    // form, the channels are DEPT and DateTime, and the DateTime unit is
                    // 'yyyy-MM-dd HH:mm:ss ' with its trailing space.
                    ChannelListType channel = new ChannelListType()
                    {
                        name = "DateTime",
                        unit = dateTimeFormat
                    };
                    channels.Add(channel);
                }
                else
                {
                    // Every other curve maps to one channel using its mnemonic and unit.
                    ChannelListType channel = new ChannelListType()
                    {
                        name = sections[curveSection].InformationLines[lineNum].Mnemonic,
                        unit = sections[curveSection].InformationLines[lineNum].Unit
                    };
                    channels.Add(channel);
                }
            }
            return true;
        }

        private string ParseDate(string date)
        {
            // Tries three exact invariant-culture patterns and returns the first pattern that
            // matches the sample value, or empty when none does; the result is the pattern, not
            // the parsed date.
            var provider = System.Globalization.CultureInfo.InvariantCulture;
            var style = System.Globalization.DateTimeStyles.None;
            var pattern = "yyyy-MM-dd";
            DateTime dt;
            if (DateTime.TryParseExact(date, pattern, provider,style, out dt))
                return pattern;
            pattern = "yyyy.MM.dd";
            if (DateTime.TryParseExact(date, pattern, provider, style, out dt))
                return pattern;
            pattern = "yyyyMMdd";
            if (DateTime.TryParseExact(date, pattern, provider, style, out dt))
                return pattern;
            return "";
        }
        private string ParseTime(string time)
        {
            // Uses the same approach as ParseDate with four patterns; a value with fractional
            // seconds matches only with exactly three digits after the dot.
            var provider = System.Globalization.CultureInfo.InvariantCulture;
            var style = System.Globalization.DateTimeStyles.None;
            var pattern = "HH:mm:ss";
            DateTime dt;
            if (DateTime.TryParseExact(time, pattern, provider, style, out dt))
                return pattern;
            pattern = "HH:mm:ss.fff";
            if (DateTime.TryParseExact(time, pattern, provider, style, out dt))
                return pattern;
            pattern = "HHmmss";
            if (DateTime.TryParseExact(time, pattern, provider, style, out dt))
                return pattern;
            pattern = "HHmmss.fff";
            if (DateTime.TryParseExact(time, pattern, provider, style, out dt))
                return pattern;
            return "";
        }
        /// <summary>
        /// Returns list of all properties in file
        /// </summary>
        public List<PropertyType> GetPropertiesForDMS()
        {
            // Walks well and parameter sections in file order and ignores the mnemonic, so two
            // lines with the same description give two properties with the same name.
            List<PropertyType> properties = new List<PropertyType>();
            foreach (var section in sections)
            {
                if (section.type == SectionTypes.WellInformation ||
                    section.type == SectionTypes.ParameterInformation)
                {
                    foreach (var line in section.InformationLines)
                    {
                        // Lines whose data is empty or whitespace are skipped.
                        if (string.IsNullOrWhiteSpace(line.Data))
                            continue;
                        var prop = new PropertyType();
                        prop.Name = CheckAndReplaceName(line.Description);
                        prop.Value = line.Data;
                        prop.ToSave = true;
                        properties.Add(prop);
                    }
                }
            }
            return properties;
        }
        private string CheckAndReplaceName(string name)
        {
            // For example, ' Well name (main) ' trims to 'Well name (main)' and becomes
            // 'Well_name__main_'. Characters outside the list, such as tabs, are kept.
            var tmp = RemoveSpaces(name);
            var notAllowed = " -/?!@#$%^&*()=+,.{}[]";
            foreach (var c in notAllowed)
                tmp = tmp.Replace(c, '_');
            return tmp;
        }
    }
}
