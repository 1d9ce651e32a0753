/*
 * Declares an empty public class that has no members or behavior.
 */
namespace LanteLor.Apps
{
    public class Client
    {
    }
}
