// Stand-in for FluffyUnderware.Curvy.Generator: the game imports the namespace but uses none of its types.
namespace FluffyUnderware.Curvy.Generator
{
    internal static class Namespace
    {
    }
}
