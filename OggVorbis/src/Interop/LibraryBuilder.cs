/*
 * Turns an interface into a native-library binding at run time. For every method of T it emits a
 * static P/Invoke stub bound to the export of the same name in the given library, plus an instance
 * method that implements the interface by forwarding all arguments to that stub. The resulting
 * dynamic type is instantiated once and returned as T, so callers invoke native functions through
 * ordinary interface calls.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace OggVorbis.Interop
{
    internal static class LibraryBuilder
    {
        public static T LoadLibrary<T>(string library, CallingConvention convention, CharSet charset)
        {
            var aName = new AssemblyName("DynamicDllInvoke");
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.Run);
            var mb = ab.DefineDynamicModule("DynamicDllModule");
            var tb = mb.DefineType("DynamicDllInvokeType", TypeAttributes.UnicodeClass);

            foreach (var method in typeof(T).GetMethods())
            {
                var methodArgs = method.GetParameters().Select(param => param.ParameterType).ToArray();

                // The stub gets an "orig_" prefix so it cannot clash with the forwarding method,
                // while its entry point stays the interface method's own name.
                var pb = tb.DefinePInvokeMethod("orig_" + method.Name, library, method.Name, MethodAttributes.Static | MethodAttributes.Public | MethodAttributes.PinvokeImpl, CallingConventions.Standard, method.ReturnType, methodArgs, convention, charset);

                // apply this flag
                pb.SetImplementationFlags(pb.GetMethodImplementationFlags() | MethodImplAttributes.PreserveSig);

                const MethodAttributes mAttribs = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.NewSlot;
                var mg = tb.DefineMethod(method.Name, mAttribs, method.CallingConvention, method.ReturnType, methodArgs);

                var ilGenerator = mg.GetILGenerator();
                // Argument 0 of an instance method is the hidden this, so parameter k is loaded as
                // argument k+1. For example, a fourth parameter (index 3) is loaded with Ldarg_S
                // 4.
                for (var index = 0; index < methodArgs.Count(); index++)
                {
                    if (index == 0) ilGenerator.Emit(OpCodes.Ldarg_1);
                    else if (index == 1) ilGenerator.Emit(OpCodes.Ldarg_2);
                    else if (index == 2) ilGenerator.Emit(OpCodes.Ldarg_3);
                    else if (index < 128) ilGenerator.Emit(OpCodes.Ldarg_S, (byte)(index + 1));
                    else ilGenerator.Emit(OpCodes.Ldarg, (short)(index + 1));
                }

                ilGenerator.EmitCall(OpCodes.Call, pb, null);
                ilGenerator.Emit(OpCodes.Ret);
            }
            tb.AddInterfaceImplementation(typeof(T));

            return (T)Activator.CreateInstance(tb.CreateType());
        }
    }
}
