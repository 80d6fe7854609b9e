using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Model;
using Xunit;

// The stand-in's open model and work plane are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HollowCoreQuantities.Tests
{
    /// <summary>
    /// Runs the plug-ins as the host finds them, MEF exports named by their CustomProperty, on a
    /// model file loaded into the stand-in of the host's API. The example's sample holds slabs 1
    /// to 3, model.json slabs 5 to 7. Expected values are worked out by hand.
    /// </summary>
    public class HollowCoreQuantityPluginTests
    {
        private const string SampleModel = "slabs.json";
        private const string TestModel = "model.json";

        private static readonly Dictionary<string, ICustomPropertyPlugin> Plugins =
            new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "HollowCoreQuantities.dll"))
                .GetExports<ICustomPropertyPlugin, IDictionary<string, object>>()
                .ToDictionary(plugin => (string) plugin.Metadata["CustomProperty"], plugin => plugin.Value);

        private static double Quantity(string modelFile, string property, int objectId)
        {
            Load(modelFile);
            return Plugins[property].GetDoubleProperty(objectId);
        }

        private static void Load(string modelFile)
        {
            ModelFile.Load(Path.Combine(AppContext.BaseDirectory, modelFile));
        }

        [Theory]
        [InlineData("CUSTOM.HC_GROSS_AREA", 1, 6000 * 1200)]
        [InlineData("CUSTOM.HC_NET_AREA", 2, 6000 * 1200 - 500 * 1200 / 2 - 500 * 300 - 400 * 400)]
        [InlineData("CUSTOM.HC_OPENINGS_L", 2, 300 + 500 + 300 + 500 + 4 * 400)]
        [InlineData("CUSTOM.HC_RECESSES_L", 2, 2 * (600 + 400))]
        [InlineData("CUSTOM.HC_SAWINGS_SIDE", 3, 6003.332)] // the hypotenuse of 6000 and 200
        [InlineData("CUSTOM.HC_SAWINGS_END_L", 2, 1300)] // the hypotenuse of 500 and 1200
        [InlineData("CUSTOM.HC_SAWINGS_END_N", 2, 1)]
        [InlineData("CUSTOM.HC_INSUL_CUT_L", 2, 200 + 500 + 200)]
        public void EachPropertyMeasuresTheSampleSlab(string property, int assemblyId, double expected)
        {
            Assert.Equal(expected, Quantity(SampleModel, property, assemblyId), 3);
        }

        [Fact]
        public void IdsThatSelectNoAssemblyGiveZero()
        {
            Load(SampleModel);
            foreach (var plugin in Plugins.Values)
            {
                // 11 is a part, 999 selects nothing.
                foreach (int objectId in new[] { 11, 999 })
                {
                    Assert.Equal(0, plugin.GetDoubleProperty(objectId));
                    Assert.Equal(0, plugin.GetIntegerProperty(objectId));
                    Assert.Equal("0", plugin.GetStringProperty(objectId));
                }
            }
        }

        [Fact]
        public void IntegerGetterTruncatesAndStringGetterIsInvariant()
        {
            Load(SampleModel);
            var plugin = Plugins["CUSTOM.HC_SAWINGS_SIDE"];
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(6003, plugin.GetIntegerProperty(3));
                Assert.StartsWith("6003.332", plugin.GetStringProperty(3));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SlabAlongGlobalYGivesTheSameQuantitiesAsAlongX()
        {
            // Slab 5 is slab 3 turned to run along Y, with its own coordinate system.
            foreach (string property in Plugins.Keys)
            {
                Assert.Equal(Quantity(SampleModel, property, 3), Quantity(TestModel, property, 5), 6);
            }
        }

        [Fact]
        public void SectionInTwoPiecesTakesTheConvexHullAsOuterContour()
        {
            // The gap between the pieces lies inside the hull, so it is no notch.
            Assert.Equal(0, Quantity(TestModel, "CUSTOM.HC_OPENINGS_L", 6));
            Assert.Equal((3500 + 2300) * 1200, Quantity(TestModel, "CUSTOM.HC_NET_AREA", 6), 3);
        }

        [Fact]
        public void RecessOverTheSlabEdgeCountsItsPartInsideAndTheEdgeAcrossItsMouth()
        {
            Assert.Equal(200 + 600 + 200 + 600, Quantity(TestModel, "CUSTOM.HC_RECESSES_L", 7), 3);
        }

        [Fact]
        public void SquareEndsAreNoEndSawingsAndOnlyConcreteSecondariesWidenTheGrossArea()
        {
            Assert.Equal(0, Quantity(SampleModel, "CUSTOM.HC_SAWINGS_END_N", 1));
            Assert.Equal(0, Quantity(SampleModel, "CUSTOM.HC_SAWINGS_END_L", 1));
            // Slab 2's concrete end adds 200 to its length; its insulation, 500 out, adds nothing.
            Assert.Equal((6000 + 200) * 1200, Quantity(SampleModel, "CUSTOM.HC_GROSS_AREA", 2), 3);
        }
    }
}
