using System;
using System.Collections.Generic;

namespace dravevo
{
    /// <summary>
    /// Measuring units of a saved layout (LDData.dataReaderSettings).
    /// </summary>
    [Serializable]
    public class DataReaderSettings
    {
        public List<UnitListType> unitList = new List<UnitListType>();
    }
}
