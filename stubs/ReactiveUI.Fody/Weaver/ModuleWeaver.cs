// Stand-in of the ReactiveUI.Fody weaver: each [Reactive] auto-property of an IReactiveObject gets
// the setter `set => this.RaiseAndSetIfChanged(ref <backing field>, value, "Name");`.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

/// <summary>
/// Stub weaver: for every property marked with the [Reactive] attribute, in every type of the
/// module, it checks that the property has a compiler backing field and a setter body, and that the
/// type or one of its base types implements IReactiveObject; otherwise it throws a
/// WeavingException. It then replaces the setter with one call to RaiseAndSetIfChanged and drops
/// that call's result. The method reference is imported once, from the referenced ReactiveUI
/// assembly, the first time a property needs it.
/// </summary>
public class ModuleWeaver : BaseModuleWeaver
{
    const string Attr = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

    public override void Execute()
    {
        MethodReference raise = null;
        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var prop in type.Properties)
        {
            var attr = prop.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == Attr);
            if (attr == null) continue;
            var field = type.Fields.FirstOrDefault(f => f.Name == $"<{prop.Name}>k__BackingField");
            if (field == null || prop.SetMethod == null || !prop.SetMethod.HasBody)
                throw new WeavingException($"[Reactive] {type.FullName}.{prop.Name}: not an auto-property with a setter");
            if (!IsReactiveObject(type))
                throw new WeavingException($"[Reactive] {type.FullName}.{prop.Name}: {type.Name} does not implement ReactiveUI.IReactiveObject");
            raise = raise ?? ImportRaise();

            var call = new GenericInstanceMethod(raise);
            call.GenericArguments.Add(type);
            call.GenericArguments.Add(prop.PropertyType);
            var body = prop.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, prop.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            WriteDebug($"[Reactive] wove {type.FullName}.{prop.Name}");
        }
    }

    static bool IsReactiveObject(TypeDefinition type)
    {
        for (var t = type; t != null; t = t.BaseType?.Resolve())
            if (t.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                return true;
        return false;
    }

    MethodReference ImportRaise()
    {
        var name = ModuleDefinition.AssemblyReferences.FirstOrDefault(r => r.Name == "ReactiveUI")
            ?? throw new WeavingException("[Reactive] is used but the assembly does not reference ReactiveUI");
        var ext = ModuleDefinition.AssemblyResolver.Resolve(name).MainModule
            .GetType("ReactiveUI.IReactiveObjectExtensions");
        return ModuleDefinition.ImportReference(ext.Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
    }

    public override IEnumerable<string> GetAssembliesForScanning() => Enumerable.Empty<string>();

    // Fody's cleaning would drop the reference named after this weaver less ".Fody", i.e. ReactiveUI itself.
    public override bool ShouldCleanReference => false;
}
