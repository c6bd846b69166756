// Stand-in for MelonLoader, the loader that starts the mod inside the game: the attribute that names
// the mod, the callbacks the loader makes, and a logger that writes to the console.
namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute(Type type, string name, string version, string author) : Attribute
{
    public Type SystemType => type;
    public string Name => name;
    public string Version => version;
    public string Author => author;
}

public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; } = new();
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnFixedUpdate() { }
    public virtual void OnDeinitializeMelon() { }
}

public static class MelonLogger
{
    public sealed class Instance
    {
        public void Msg(string text) => Console.WriteLine(text);
        public void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public void Error(string text) => Console.WriteLine("[Error] " + text);
    }
}
