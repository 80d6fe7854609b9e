/*
 * Publishes the slab's gross area as a custom property through a MEF export. Each request builds
 * the full quantity set for the object id and returns zero when the id does not select an
 * assembly.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using Tekla.Structures.CustomPropertyPlugin;

namespace HollowCoreQuantities
{
    [Export(typeof(ICustomPropertyPlugin))]
    [ExportMetadata("CustomProperty", "CUSTOM.HC_GROSS_AREA")]
    public class HollowCoreGrossAreaPlugin : HollowCoreQuantityPluginBase, ICustomPropertyPlugin
    {
        #region ICustomPropertyPlugin realization

        public double GetDoubleProperty(Int32 objectId)
        {
            var quantities = CalculateSlabQuantities(objectId);
            if (quantities == null) { return 0; }

            return quantities.GrossArea;
        }

        public int GetIntegerProperty(Int32 objectId)
        {
            // The cast truncates toward zero, so 12.9 becomes 12.
            return (int)GetDoubleProperty(objectId);
        }

        public string GetStringProperty(Int32 objectId)
        {
            return GetDoubleProperty(objectId).ToString(NumberFormatInfo.InvariantInfo);
        }

        #endregion
    }
}
