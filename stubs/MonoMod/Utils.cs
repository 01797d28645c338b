// Stand-in for MonoMod.Utils: DynamicData and DynData, reflection on members plus extra per-object values.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MonoMod.Utils {
    public class DynamicData {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
        static readonly ConditionalWeakTable<object, DynamicData> table = new ConditionalWeakTable<object, DynamicData>();

        readonly object target;
        readonly Dictionary<string, object> extra = new Dictionary<string, object>();

        /// <summary>
        /// Only this private constructor exists here, so every instance comes from For and is
        /// shared per object; MonoMod's DynamicData also has public constructors.
        /// </summary>
        DynamicData(object obj) { target = obj; }

        public static DynamicData For(object obj) => table.GetValue(obj, o => new DynamicData(o));

        MemberInfo Find(string name) {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType) {
                FieldInfo f = t.GetField(name, Members);
                if (f != null) return f;
                PropertyInfo p = t.GetProperty(name, Members);
                if (p != null) return p;
            }
            return null;
        }

        public bool TryGet(string name, out object value) {
            switch (Find(name)) {
                case FieldInfo f: value = f.GetValue(target); return true;
                case PropertyInfo p: value = p.GetValue(target); return true;
            }
            lock (extra) return extra.TryGetValue(name, out value);
        }

        public bool TryGet<T>(string name, out T value) {
            bool found = TryGet(name, out object v);
            value = v == null ? default : (T)v;
            return found;
        }

        public object Get(string name) => TryGet(name, out object v) ? v : null;

        public T Get<T>(string name) => TryGet(name, out T v) ? v : default;

        public void Set(string name, object value) {
            switch (Find(name)) {
                case FieldInfo f: f.SetValue(target, value); return;
                case PropertyInfo p: p.SetValue(target, value); return;
            }
            lock (extra) extra[name] = value;
        }
    }

    public class DynData<TTarget> where TTarget : class {
        readonly DynamicData data;

        public DynData(TTarget obj) { data = DynamicData.For(obj); }

        public T Get<T>(string name) => data.Get<T>(name);

        public object this[string name] {
            get => data.Get(name);
            set => data.Set(name, value);
        }
    }
}
