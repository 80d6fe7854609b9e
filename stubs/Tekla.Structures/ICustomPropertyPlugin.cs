// Stand-in of the host program's API (Tekla.Structures), not the real assembly: only the members
// that the plug-ins call.
using System;

namespace Tekla.Structures.CustomPropertyPlugin
{
    /// <summary>
    /// A custom property that the host finds through MEF and asks for a value of a model object.
    /// </summary>
    public interface ICustomPropertyPlugin
    {
        double GetDoubleProperty(Int32 objectId);
        int GetIntegerProperty(Int32 objectId);
        string GetStringProperty(Int32 objectId);
    }
}
