// Stand-in for MonoMod.ModInterop; the mod only names the namespace.
namespace MonoMod.ModInterop {
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class ModExportNameAttribute : System.Attribute {
        public ModExportNameAttribute(string name) { }
    }
}
