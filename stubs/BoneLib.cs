// Stand-in for BoneLib, the game's modding library: the level hooks that the host raises, the player's
// rig that the host sets, and a BoneMenu whose pages keep their elements so that the host can press
// them or set their values as the user does in the menu.
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public struct LevelInfo;

    public static class Hooking
    {
        public static Action<LevelInfo> OnLevelLoading, OnLevelLoaded;
        public static Action OnLevelUnloaded;
    }

    public static class Player
    {
        public static RigManager RigManager { get; set; }
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element(string name)
    {
        public string Name => name;
    }

    public sealed class Page(string name) : Element(name)
    {
        public static Page Root { get; } = new("Root");
        public List<Element> Elements { get; } = [];

        public Page CreatePage(string name, Color color) => Add(new Page(name));
        public FunctionElement CreateFunction(string name, Color color, Action callback) => Add(new FunctionElement(name, callback));
        public ValueElement<float> CreateFloat(string name, Color color, float startingValue, float increment, float minValue,
            float maxValue, Action<float> callback) => Add(new ValueElement<float>(name, startingValue, minValue, maxValue, callback));
        public ValueElement<int> CreateInt(string name, Color color, int startingValue, int increment, int minValue,
            int maxValue, Action<int> callback) => Add(new ValueElement<int>(name, startingValue, minValue, maxValue, callback));
        public ValueElement<bool> CreateBool(string name, Color color, bool startingValue, Action<bool> callback) =>
            Add(new ValueElement<bool>(name, startingValue, false, true, callback));
        /// <summary>The newest element of that kind and name, as the user sees it on the page.</summary>
        public T Find<T>(string name) where T : Element => Elements.OfType<T>().Last(element => element.Name == name);

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }

    public sealed class FunctionElement(string name, Action callback) : Element(name)
    {
        public void Press() => callback();
    }

    public sealed class ValueElement<T>(string name, T startingValue, T min, T max, Action<T> callback) : Element(name)
        where T : IComparable<T>
    {
        private T current = startingValue;

        /// <summary>A value set stays within the element's bounds, as the menu's buttons keep it.</summary>
        public T Value
        {
            get => current;
            set
            {
                current = value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
                callback(current);
            }
        }
    }
}
