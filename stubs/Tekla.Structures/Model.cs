// Stand-in of the host program's API (Tekla.Structures), not the real assembly: only the members
// that the plug-ins call. The open model is the one that ModelFile.Load read last.
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>
    /// A connection to the open model. Every instance sees the same model and the same work plane.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Returns the object with the given id, or null when the open model has none.
        /// </summary>
        public ModelObject SelectModelObject(Identifier identifier)
        {
            ModelObject modelObject;
            return ModelFile.Objects.TryGetValue(identifier.ID, out modelObject) ? modelObject : null;
        }

        public WorkPlaneHandler GetWorkPlaneHandler()
        {
            return new WorkPlaneHandler();
        }
    }

    public class WorkPlaneHandler
    {
        private static TransformationPlane currentPlane = new TransformationPlane();

        public TransformationPlane GetCurrentTransformationPlane()
        {
            return currentPlane;
        }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            currentPlane = plane;
            return true;
        }
    }

    /// <summary>
    /// A work plane. Coordinates in it are measured from its origin along its unit X and Y axes
    /// and their cross product.
    /// </summary>
    public class TransformationPlane
    {
        private readonly Point origin;
        private readonly Vector axisX, axisY, axisZ;

        /// <summary>
        /// The model's global system.
        /// </summary>
        public TransformationPlane() : this(new CoordinateSystem(new Point(0, 0, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)))
        {
        }

        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
            origin = coordinateSystem.Origin;
            axisX = coordinateSystem.AxisX.GetNormal();
            axisY = coordinateSystem.AxisY.GetNormal();
            axisZ = axisX.Cross(axisY);
        }

        internal Point ToLocal(Point global)
        {
            var offset = new Vector(global - origin);
            return new Point(offset.Dot(axisX), offset.Dot(axisY), offset.Dot(axisZ));
        }

        internal Point ToGlobal(Point local)
        {
            return new Point(origin.X + local.X * axisX.X + local.Y * axisY.X + local.Z * axisZ.X,
                             origin.Y + local.X * axisX.Y + local.Y * axisY.Y + local.Z * axisZ.Y,
                             origin.Z + local.X * axisX.Z + local.Y * axisY.Z + local.Z * axisZ.Z);
        }
    }

    public abstract class ModelObject
    {
    }

    public class ModelObjectEnumerator : IEnumerable
    {
        private readonly List<ModelObject> objects;

        internal ModelObjectEnumerator(List<ModelObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class Assembly : ModelObject
    {
        internal Part MainPart;
        internal readonly ArrayList Secondaries = new ArrayList();

        public ModelObject GetMainPart()
        {
            return MainPart;
        }

        public ArrayList GetSecondaries()
        {
            return Secondaries;
        }
    }

    /// <summary>
    /// A part whose solid is the prism of its plan regions between global Z Bottom and Top.
    /// </summary>
    public class Part : ModelObject
    {
        internal string MaterialType;
        internal double? Density;
        internal double Bottom, Top;
        internal double[][][][] Regions;
        internal CoordinateSystem CoordinateSystem;
        internal readonly List<ModelObject> Children = new List<ModelObject>();

        public Solid GetSolid()
        {
            return GetSolid(Solid.SolidCreationTypeEnum.NORMAL);
        }

        /// <summary>
        /// The solid answers in the work plane that is current now.
        /// </summary>
        public Solid GetSolid(Solid.SolidCreationTypeEnum type)
        {
            return new Solid(Regions, Bottom, Top, new WorkPlaneHandler().GetCurrentTransformationPlane());
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return CoordinateSystem;
        }

        public ModelObjectEnumerator GetChildren()
        {
            return new ModelObjectEnumerator(Children);
        }

        #region Report properties

        public bool GetReportProperty(string name, ref string value)
        {
            if (name != "MATERIAL_TYPE" || MaterialType == null) { return false; }

            value = MaterialType;
            return true;
        }

        public bool GetReportProperty(string name, ref double value)
        {
            if (name != "MATERIAL.PLATE_DENSITY" || !Density.HasValue) { return false; }

            value = Density.Value;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A cut: its operative part is taken out of the part whose child it is.
    /// </summary>
    public class BooleanPart : ModelObject
    {
        public Part OperativePart { get; set; }
    }
}
