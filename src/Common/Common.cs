/*
 * Holds one compile-time switch for collider support, set to false.
 */
namespace Common
{
    static class Common
    {
        public const bool IsColliderSupport = false;
    }
}
