// Stand-in for MonoMod.Cil: IL editing over Harmony CodeInstructions, shown as Mono.Cecil instructions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using SRE = System.Reflection.Emit;

namespace MonoMod.Cil {
    public enum MoveType { Before, After }

    /// <summary>
    /// Unlike MonoMod's ILContext, which wraps the method's Cecil body, this one holds only a list
    /// of Cecil instructions rebuilt from Harmony's code, with no Method, Body or IL processor
    /// behind it.
    /// </summary>
    public class ILContext {
        public delegate void Manipulator(ILContext il);

        internal static readonly ModuleDefinition Module = ModuleDefinition.CreateModule("MonoModStubScratch", ModuleKind.Dll);
        static readonly Dictionary<short, OpCode> cecilOps = new Dictionary<short, OpCode>();
        static readonly Dictionary<short, SRE.OpCode> sreOps = new Dictionary<short, SRE.OpCode>();

        static ILContext() {
            foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (f.GetValue(null) is OpCode op) cecilOps[op.Value] = op;
            foreach (FieldInfo f in typeof(SRE.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (f.GetValue(null) is SRE.OpCode op) sreOps[op.Value] = op;
        }

        internal readonly Dictionary<Instruction, CodeInstruction> codes = new Dictionary<Instruction, CodeInstruction>();
        public List<Instruction> Instrs { get; } = new List<Instruction>();

        internal ILContext(IEnumerable<CodeInstruction> instructions) {
            foreach (CodeInstruction ci in instructions) Instrs.Add(Wrap(ci, Import(ci.operand)));
        }

        internal Instruction Wrap(CodeInstruction ci, object operand) {
            Instruction ins = Instruction.Create(OpCodes.Nop);
            ins.OpCode = cecilOps[ci.opcode.Value];
            ins.Operand = operand;
            codes[ins] = ci;
            return ins;
        }

        internal static SRE.OpCode ToSre(OpCode op) => sreOps[op.Value];

        internal static object Import(object operand) {
            lock (Module) {
                try {
                    switch (operand) {
                        case FieldInfo f: return Module.ImportReference(f);
                        case MethodBase m: return Module.ImportReference(m);
                        case Type t: return Module.ImportReference(t);
                        default: return operand;
                    }
                } catch (Exception) {
                    return operand;
                }
            }
        }

        internal static bool SameType(TypeReference t, Type type) => t != null && Import(type) is TypeReference r && r.FullName == t.FullName;

        internal List<CodeInstruction> ToCodes() =>
            Instrs.Select(i => codes.TryGetValue(i, out CodeInstruction ci) ? ci : new CodeInstruction(ToSre(i.OpCode), i.Operand)).ToList();
    }

    public class ILCursor {
        public ILCursor(ILContext context) { Context = context; }

        public ILContext Context { get; }
        public int Index { get; set; }

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
            List<Instruction> instrs = Context.Instrs;
            for (int i = Index; i + predicates.Length <= instrs.Count; i++) {
                int j = 0;
                while (j < predicates.Length && predicates[j](instrs[i + j])) j++;
                if (j < predicates.Length) continue;
                Index = moveType == MoveType.After ? i + j : i;
                return true;
            }
            return false;
        }

        public ILCursor Emit(OpCode opcode) => Insert(new CodeInstruction(ILContext.ToSre(opcode)), null);

        public ILCursor EmitDelegate<T>(T del) where T : Delegate {
            CodeInstruction ci = CodeInstruction.CallClosure(del);
            return Insert(ci, ILContext.Import(ci.operand));
        }

        ILCursor Insert(CodeInstruction ci, object operand) {
            Context.Instrs.Insert(Index++, Context.Wrap(ci, operand));
            return this;
        }
    }

    public static class ILPatternMatchingExt {
        public static bool MatchLdstr(this Instruction instr, string value) =>
            instr.OpCode == OpCodes.Ldstr && instr.Operand as string == value;

        public static bool MatchStfld<T>(this Instruction instr, string name) =>
            instr.OpCode == OpCodes.Stfld && instr.Operand is FieldReference f && f.Name == name && ILContext.SameType(f.DeclaringType, typeof(T));

        public static bool MatchIsinst<T>(this Instruction instr) =>
            instr.OpCode == OpCodes.Isinst && instr.Operand is TypeReference t && ILContext.SameType(t, typeof(T));

        public static bool MatchCall(this Instruction instr, out MethodReference method) {
            method = instr.OpCode == OpCodes.Call ? instr.Operand as MethodReference : null;
            return method != null;
        }
    }
}
