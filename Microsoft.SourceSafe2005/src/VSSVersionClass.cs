/*
 * Exposes a COM version record to managed code as a runtime-callable class whose members are all
 * explicitly implemented read-only properties with extern getters, so each read is forwarded to
 * the COM object rather than running managed code. Callers must cast to an interface type to reach
 * any getter, because explicit implementation hides them on the class itself.
 */
namespace Microsoft.SourceSafe2005
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with the Guid makes construction create the COM object registered under that class
    /// ID, and ClassInterfaceType.None stops a generated class interface from being exposed.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("783CD4EC-9D54-11CF-B8EE-00608CC9A71F"), ComImport]
    public class VSSVersionClass : IVSSVersion, VSSVersion, IVSSVersionOld
    {
        extern string IVSSVersionOld.Username
        {
            // BStr marshaling converts the returned COM string into a .NET string.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern int IVSSVersionOld.VersionNumber
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        extern string IVSSVersionOld.Action
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern DateTime IVSSVersionOld.Date
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        extern string IVSSVersionOld.Comment
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IVSSVersionOld.Label
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Interface marshaling wraps the returned COM interface pointer in a managed wrapper typed
        /// as VSSItem.
        /// </summary>
        extern VSSItem IVSSVersionOld.VSSItem
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// LabelComment is implemented only for IVSSVersion, so it cannot be read through an
        /// IVSSVersionOld reference.
        /// </summary>
        extern string IVSSVersion.LabelComment
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
