// Stand-in for Il2CppInterop, which wraps the game's Il2Cpp objects and arrays for managed code: here
// the objects are plain managed ones and the arrays are managed arrays of a fixed size.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T>(int size)
    {
        private readonly T[] items = new T[size];
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Length => items.Length;
    }

    public sealed class Il2CppReferenceArray<T>(int size) : Il2CppArrayBase<T>(size) where T : Il2CppObjectBase;
    public sealed class Il2CppStructArray<T>(int size) : Il2CppArrayBase<T>(size) where T : struct;
}
