/*
 * Publishes the count of end sawings as a MEF-exported custom property. The integer getter does
 * the work, and the double and string getters convert its result, so no fractional value appears.
 * Zero is returned when the id does not select an assembly.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using Tekla.Structures.CustomPropertyPlugin;

namespace HollowCoreQuantities
{
    [Export(typeof(ICustomPropertyPlugin))]
    [ExportMetadata("CustomProperty", "CUSTOM.HC_SAWINGS_END_N")]
    public class HollowCoreNumberOfEndSawingsPlugin : HollowCoreQuantityPluginBase, ICustomPropertyPlugin
    {
        #region ICustomPropertyPlugin realization

        public double GetDoubleProperty(Int32 objectId)
        {
            return GetIntegerProperty(objectId);
        }

        public int GetIntegerProperty(Int32 objectId)
        {
            var quantities = CalculateSlabQuantities(objectId);
            if (quantities == null) { return 0; }

            return quantities.NumberOfEndSawings;
        }

        public string GetStringProperty(Int32 objectId)
        {
            return GetIntegerProperty(objectId).ToString(NumberFormatInfo.InvariantInfo);
        }

        #endregion
    }
}
