/*
 * Declares a value type that holds only a name string.
 */
namespace Common.Structs
{
    public struct ModelInfo
    {
        public string name;
    }
}
