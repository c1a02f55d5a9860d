// Stand-in for WeeGems, which is not served: the program imports the namespaces WeeGems and
// WeeGems.Require and calls System.Require (017) through them, so the namespaces alone are needed.
namespace WeeGems
{
    internal static class NamespaceHolder { }
}

namespace WeeGems.Require
{
    internal static class NamespaceHolder { }
}

namespace WeeGems.Threading
{
    internal static class NamespaceHolder { }
}
