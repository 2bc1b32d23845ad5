using System;

namespace SimpleViewer_SL.code
{
    /// <summary>
    /// Holds namespace documentation only; the Obsolete error flag blocks any use in code.
    /// </summary>
    [Obsolete("Used for documentation of namespace in Sandcastle Help File Builder", true)]
    class NamespaceDoc
    {
    }
}
