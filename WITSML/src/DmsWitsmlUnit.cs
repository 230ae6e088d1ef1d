/*
 * Converts a value from one unit to another by passing the factor and offset of the UnitIn and
 * UnitOut properties to the converter's calculation.
 */
using System;

namespace WITSML
{
    public class DmsWitsmlUnit
    {
        public dravevo.UnitConverter.unitType UnitIn { get; set;}
        public dravevo.UnitConverter.unitType UnitOut { get; set; }
        public object WitsmlUnit { get; set; }

        public double Convert(double value) {
             return dravevo.UnitConverter.CalculateValue(value, UnitIn.factor, UnitIn.offset, UnitOut.factor, UnitOut.offset);
         }
    }
}
