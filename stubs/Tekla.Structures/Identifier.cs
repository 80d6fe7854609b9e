// Stand-in of the host program's API (Tekla.Structures), not the real assembly: only the members
// that the plug-ins call.
using System;

namespace Tekla.Structures
{
    /// <summary>
    /// The id of an object in the open model.
    /// </summary>
    public class Identifier
    {
        public Identifier(Int32 id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }
}
