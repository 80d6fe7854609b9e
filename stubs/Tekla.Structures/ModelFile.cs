// Part of the stand-in of the host program's API, and not in the host's API: the stand-in's own
// way of opening a model, read from a JSON model file (the format is in the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public static class ModelFile
    {
        /// <summary>
        /// The open model: every assembly, part and cut of the file by its id.
        /// </summary>
        internal static Dictionary<int, ModelObject> Objects = new Dictionary<int, ModelObject>();

        /// <summary>
        /// Reads a model file and replaces the open model with it.
        /// </summary>
        public static void Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var file = JsonSerializer.Deserialize<FileData>(File.ReadAllText(path), options);
            var objects = new Dictionary<int, ModelObject>();
            foreach (AssemblyData assemblyData in file.Assemblies)
            {
                var assembly = new Assembly { MainPart = CreatePart(assemblyData.MainPart, objects) };
                foreach (PartData secondary in assemblyData.Secondaries)
                {
                    assembly.Secondaries.Add(CreatePart(secondary, objects));
                }
                objects[assemblyData.Id] = assembly;
            }
            Objects = objects;
        }

        private static Part CreatePart(PartData data, Dictionary<int, ModelObject> objects)
        {
            var system = data.CoordinateSystem;
            var part = new Part
            {
                MaterialType = data.MaterialType,
                Density = data.Density,
                Bottom = data.Bottom,
                Top = data.Top,
                Regions = data.Regions,
                CoordinateSystem = system == null
                    ? new CoordinateSystem(new Point(0, 0, 0), new Vector(1, 0, 0), new Vector(0, 0, 1))
                    : new CoordinateSystem(ToVector(system.Origin), ToVector(system.AxisX), ToVector(system.AxisY))
            };
            objects[data.Id] = part;
            foreach (PartData cutData in data.Cuts)
            {
                var cut = new BooleanPart { OperativePart = CreatePart(cutData, objects) };
                part.Children.Add(cut);
                objects[cutData.Id] = cut;
            }
            return part;
        }

        private static Vector ToVector(double[] xyz)
        {
            return new Vector(xyz[0], xyz[1], xyz[2]);
        }

        #region File format

        internal class FileData
        {
            public List<AssemblyData> Assemblies { get; set; } = new List<AssemblyData>();
        }

        internal class AssemblyData
        {
            public int Id { get; set; }
            public PartData MainPart { get; set; }
            public List<PartData> Secondaries { get; set; } = new List<PartData>();
        }

        internal class PartData
        {
            public int Id { get; set; }
            public string MaterialType { get; set; }
            public double? Density { get; set; }
            public double Bottom { get; set; }
            public double Top { get; set; }
            public double[][][][] Regions { get; set; } = new double[0][][][];
            public CoordinateSystemData CoordinateSystem { get; set; }
            public List<PartData> Cuts { get; set; } = new List<PartData>();
        }

        internal class CoordinateSystemData
        {
            public double[] Origin { get; set; }
            public double[] AxisX { get; set; }
            public double[] AxisY { get; set; }
        }

        #endregion
    }
}
