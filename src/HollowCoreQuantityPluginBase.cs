/*
 * Resolves a numeric object id to an assembly in the open model and runs a fresh calculator on it.
 * The plugin classes call this on every property request and treat the null result for
 * non-assemblies as zero.
 */
using System;
using Tekla.Structures;
using Tekla.Structures.Model;

namespace HollowCoreQuantities
{
    public abstract class HollowCoreQuantityPluginBase
    {
        protected HollowCoreQuantityCalculator CalculateSlabQuantities(Int32 objectId)
        {

            var model = new Model();
            var identifier = new Identifier(objectId);
            var castUnit = model.SelectModelObject(identifier) as Assembly;

            if (castUnit != null)
            {
                //calculate quantities
                var calculator = new HollowCoreQuantityCalculator(model);
                calculator.CalculateAllQuantities(castUnit);
                return calculator;
            }
            return null;
        }
    }
}
