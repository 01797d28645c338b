// Stand-in for MonoMod.RuntimeDetour: hooks and IL hooks applied through Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;
using Invoker = System.Func<object[], object>;

namespace MonoMod.RuntimeDetour {
    public class Hook : IDisposable {
        static readonly Harmony harmony = new Harmony("MonoMod.Stubs.Hook");
        static readonly Dictionary<MethodBase, List<Hook>> chains = new();
        [ThreadStatic] static MethodBase passThrough;

        readonly MethodBase method;
        readonly Invoker invoke;
        Invoker original;
        bool applied;

        // to(orig, [instance], args...) is called as invoke(object[] {[instance], args...}); orig calls CallNext.
        public Hook(MethodBase from, Delegate to) {
            method = Norm(from);
            // In this stub the target's first parameter has to be the orig delegate. MonoMod's
            // Hook also takes a target without one, which then replaces the method outright.
            MethodInfo toSig = to.GetType().GetMethod("Invoke"), origSig = toSig.GetParameters()[0].ParameterType.GetMethod("Invoke");
            ParameterExpression[] ps = origSig.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression body = Expression.Call(Expression.Constant(this), AccessTools.Method(typeof(Hook), nameof(CallNext)),
                Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
            if (origSig.ReturnType != typeof(void)) body = Expression.Convert(body, origSig.ReturnType);
            Delegate orig = Expression.Lambda(origSig.DeclaringType, body, ps).Compile();

            ParameterExpression a = Expression.Parameter(typeof(object[]));
            body = Expression.Invoke(Expression.Constant(to), toSig.GetParameters().Select((p, i) => i == 0 ? Expression.Constant(orig, p.ParameterType)
                : (Expression)Expression.Convert(Expression.ArrayIndex(a, Expression.Constant(i - 1)), p.ParameterType)));
            body = toSig.ReturnType == typeof(void) ? Expression.Block(body, Expression.Constant(null)) : Expression.Convert(body, typeof(object));
            invoke = Expression.Lambda<Invoker>(body, a).Compile();

            lock (chains) {
                if (!chains.TryGetValue(method, out List<Hook> list)) chains[method] = list = new List<Hook>();
                if (list.Count == 0) harmony.Patch(method, prefix: new HarmonyMethod(Prefix(method)));
                list.Add(this);
                applied = true;
            }
        }

        public void Dispose() {
            lock (chains) {
                if (!applied) return;
                applied = false;
                chains[method].Remove(this);
                if (chains[method].Count == 0) harmony.Unpatch(method, Prefix(method));
            }
        }

        internal static MethodBase Norm(MethodBase m) => MethodBase.GetMethodFromHandle(m.MethodHandle, m.DeclaringType.TypeHandle);

        static MethodInfo Prefix(MethodBase m) =>
            AccessTools.Method(typeof(Hook), m is MethodInfo mi && mi.ReturnType != typeof(void) ? nameof(PrefixValue) : nameof(PrefixVoid));

        static Hook[] Chain(MethodBase m) {
            lock (chains) return chains.TryGetValue(m, out List<Hook> list) ? list.ToArray() : new Hook[0];
        }

        static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args) {
            object unused = null;
            return Run(__originalMethod, __instance, __args, ref unused);
        }

        static bool PrefixValue(MethodBase __originalMethod, object __instance, object[] __args, ref object __result) =>
            Run(__originalMethod, __instance, __args, ref __result);

        static bool Run(MethodBase m, object instance, object[] args, ref object result) {
            if (passThrough == m) { passThrough = null; return true; }
            Hook[] chain = Chain(m);
            if (chain.Length == 0) return true;
            result = chain[^1].invoke(m.IsStatic ? args : args.Prepend(instance).ToArray());
            return false;
        }

        object CallNext(object[] args) {
            Hook[] chain = Chain(method);
            int i = Array.IndexOf(chain, this);
            if (i > 0) return chain[i - 1].invoke(args);
            original ??= MakeOriginal(method);
            try {
                passThrough = method;
                return original(args);
            } finally {
                passThrough = null;
            }
        }

        // Calls the patched method non-virtually (constructors on the given instance); Run lets that call through.
        static Invoker MakeOriginal(MethodBase m) {
            DynamicMethod dm = new DynamicMethod("orig_" + m.Name, typeof(object), new[] { typeof(object[]) }, typeof(Hook).Module, true);
            ILGenerator il = dm.GetILGenerator();
            List<Type> types = m.GetParameters().Select(p => p.ParameterType).ToList();
            if (!m.IsStatic) types.Insert(0, m.DeclaringType);
            for (int i = 0; i < types.Count; i++) {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldelem_Ref);
                il.Emit(types[i].IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, types[i]);
            }
            if (m is ConstructorInfo ctor) il.Emit(OpCodes.Call, ctor); else il.Emit(OpCodes.Call, (MethodInfo)m);
            Type ret = (m as MethodInfo)?.ReturnType ?? typeof(void);
            if (ret == typeof(void)) il.Emit(OpCodes.Ldnull); else if (ret.IsValueType) il.Emit(OpCodes.Box, ret);
            il.Emit(OpCodes.Ret);
            return dm.CreateDelegate<Invoker>();
        }
    }

    public class ILHook : IDisposable {
        static readonly Harmony harmony = new Harmony("MonoMod.Stubs.ILHook");
        static readonly Dictionary<MethodBase, List<ILHook>> hooks = new();
        static readonly MethodInfo transpiler = AccessTools.Method(typeof(ILHook), nameof(Transpile));

        readonly MethodBase method;
        readonly ILContext.Manipulator manipulator;
        bool applied;

        public ILHook(MethodBase from, ILContext.Manipulator manipulator) {
            method = Hook.Norm(from);
            this.manipulator = manipulator;
            Update(true);
        }

        public void Dispose() => Update(false);

        void Update(bool add) {
            lock (hooks) {
                if (applied == add) return;
                if (!hooks.TryGetValue(method, out List<ILHook> list)) hooks[method] = list = new List<ILHook>();
                if (list.Count > 0) harmony.Unpatch(method, transpiler);
                if (add) list.Add(this); else list.Remove(this);
                applied = add;
                if (list.Count > 0) harmony.Patch(method, transpiler: new HarmonyMethod(transpiler));
            }
        }

        static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, MethodBase original) {
            List<CodeInstruction> codes = instructions.ToList();
            foreach (ILHook h in hooks[Hook.Norm(original)].ToArray()) {
                ILContext il = new ILContext(codes);
                h.manipulator(il);
                codes = il.ToCodes();
            }
            return codes;
        }
    }
}

namespace MonoMod.RuntimeDetour.HookGen {
    public static class HookEndpointManager {
        static readonly List<(MethodBase method, Delegate d, IDisposable hook)> live = new();

        public static void Add(MethodBase method, Delegate hookDelegate) => Keep(method, hookDelegate, new Hook(method, hookDelegate));
        public static void Remove(MethodBase method, Delegate hookDelegate) => Drop(method, hookDelegate);
        public static void Unmodify(MethodBase method, Delegate callback) => Drop(method, callback);
        public static void Modify(MethodBase method, Delegate callback) => Keep(method, callback, new ILHook(method, callback as ILContext.Manipulator
            ?? (ILContext.Manipulator)Delegate.CreateDelegate(typeof(ILContext.Manipulator), callback.Target, callback.Method)));

        static void Keep(MethodBase method, Delegate d, IDisposable hook) {
            lock (live) live.Add((Hook.Norm(method), d, hook));
        }

        static void Drop(MethodBase method, Delegate d) {
            IDisposable hook = null;
            lock (live) {
                int i = live.FindLastIndex(e => e.method == Hook.Norm(method) && e.d == d);
                if (i >= 0) { hook = live[i].hook; live.RemoveAt(i); }
            }
            hook?.Dispose();
        }
    }
}
