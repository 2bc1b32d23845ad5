using System;

namespace SimpleViewer_SL
{
    /// <summary>
    /// The NamespaceDoc is a documentation-only class used for documentation.
    /// It is required to get the "namespace summary" tag to be picked up.
    /// </summary>
    [System.ObsoleteAttribute("Used for documentation of namespace in Sandcastle Help File Builder", true)] 
    class NamespaceDoc 
    { 
    }
}
