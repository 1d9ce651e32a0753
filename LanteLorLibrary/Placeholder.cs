namespace LanteLorLibrary
{
    internal static class Placeholder
    {
    }
}
