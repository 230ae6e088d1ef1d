// Stand-in for LibplctagWrapper, the Allen-Bradley PLC library over libplctag (not available
// here), and for libplctag.NativeImport's status codes: the members dravevo calls. No PLC is ever
// reached: every tag reports a timeout and no value is parsed.
using System;
using System.Collections.Generic;

namespace libplctag.NativeImport
{
    public enum STATUS_CODES
    {
        PLCTAG_STATUS_PENDING = 1,
        PLCTAG_STATUS_OK = 0,
        PLCTAG_ERR_TIMEOUT = -32
    }
}

namespace LibplctagWrapper
{
    using libplctag.NativeImport;

    public enum CpuType { LGX, SLC, PLC5 }

    public static class DataType
    {
        public enum Types { BOOL, INT_16, UINT_16, INT_32, UINT_32, INT_64, UINT_64, FLOAT_32, FLOAT_64 }

        // The type name as written in the units file; an unknown name gives BOOL.
        public static Types GetDataType(string name)
        {
            Types type;
            return Enum.TryParse(name, true, out type) ? type : Types.BOOL;
        }
    }

    public class PlcTag
    {
        public string Name;
        public DataType.Types Type;
    }

    public class PlcTagWrapper
    {
        public List<PlcTag> PlcTags = new List<PlcTag>();

        public PlcTagWrapper(string ip, string path, CpuType cpuType, int timeout)
        {
        }

        public void AddTag(string name, DataType.Types type)
        {
            PlcTags.Add(new PlcTag { Name = name, Type = type });
        }

        public STATUS_CODES GetStatus(PlcTag tag)
        {
            return STATUS_CODES.PLCTAG_ERR_TIMEOUT;
        }

        public STATUS_CODES ReadTag(PlcTag tag)
        {
            return STATUS_CODES.PLCTAG_ERR_TIMEOUT;
        }

        public bool TryParseTag(PlcTag tag, ref float value)
        {
            return false;
        }
    }
}
