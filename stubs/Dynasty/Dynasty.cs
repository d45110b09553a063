// Stands in for the Dynasty library's CreateSimpleSingleton attribute. It only marks a class; the game creates and finds its
// singletons itself (see src/TitleStateManager.cs and src/Singleton.cs), so nothing reads it here.
using System;

namespace Dynasty
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateSimpleSingletonAttribute : Attribute
    {
        public string name { get; }
        public bool dontDestroyOnLoad { get; }
        public CreateSimpleSingletonAttribute(string name) : this(name, true) { }
        public CreateSimpleSingletonAttribute(string name, bool dontDestroyOnLoad) { this.name = name; this.dontDestroyOnLoad = dontDestroyOnLoad; }
    }
}
