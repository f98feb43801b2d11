// Stand-in for engine namespaces that the game imports and never calls: a type apiece makes each
// namespace exist.
namespace Unity.Burst
{
    internal class ImportOnly { }
}

namespace Unity.Assertions
{
    internal class ImportOnly { }
}

namespace Unity.Rendering
{
    internal class ImportOnly { }
}
