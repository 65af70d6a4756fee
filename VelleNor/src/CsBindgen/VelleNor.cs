using System;
using System.Runtime.InteropServices;

#if NETFRAMEWORK
using global::System;
using global::System.Runtime.InteropServices;
#else
using nint = global::System.IntPtr;
using nuint = global::System.UIntPtr;
#endif

namespace CsBindgen
{
    internal struct Mesh3dGeometryHandle
    {
        public nuint vertices_count;
        public nint vertices_ptr;
        public nuint faces_count;
        public nint faces_ptr;
    }
    internal struct PanelHandle
    {
        public uint id;
        public double thickness;
        public Vector3dHandle position;
        public Vector3dHandle rotation;
    }
    internal struct Polyline2dHandle
    {
        public uint id;
        public nuint vertices_count;
        public nint vertices_ptr;
        [MarshalAs(UnmanagedType.U1)]
        public bool closed;
    }
    
    internal static class UnsafeNativeMethods
    {
        const string __DllName = "talvidor_core_rs";
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint WorldOperator_New();
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void WorldOperator_Delete(nint ptr);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern Polyline2dHandle WorldOperator_CratePolyline2d(nint ptr, double* points, nuint length);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern PanelHandle WorldOperator_CreatePanel(nint ptr, double thickness);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void WorldOperator_SetPanelPosition(nint ptr, uint panel_id, double x, double y, double z);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void WorldOperator_SetPanelRotation(nint ptr, uint panel_id, double x, double y, double z);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WorldOperator_RegistPolylineToPanel(nint ptr, uint panel_entity_id, uint polyline_entity_id);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WorldOperator_SetLineType_Outer(nint ptr, uint panel_entity_id, uint polyline_entity_id);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WorldOperator_SetLineType_Hole(nint ptr, uint panel_entity_id, uint polyline_entity_id);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WorldOperator_SetLineType_Pocket(nint ptr, uint panel_entity_id, uint polyline_entity_id, double depth);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WorldOperator_SetLineType_Nobody(nint ptr, uint panel_entity_id, uint polyline_entity_id);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern Mesh3dGeometryHandle WorldOperator_CreatePanelMesh(nint ptr, uint panel_entity_id);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void WorldOperator_SetThickness(nint ptr, uint panel_entity_id, double thickness);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void WorldOperator_SetVisibleForPolylinesInPanel(nint ptr, uint panel_entity_id, [MarshalAs(UnmanagedType.U1)] bool visible);
        [DllImport(__DllName, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern void WorldOperator_Save(nint ptr, ushort* path_utf16, nuint path_length);
    }
    internal struct Vector3dHandle
    {
        public double x;
        public double y;
        public double z;
    }
}

namespace VelleNor.Engine
{
    public class WorldOperator : IDisposable
    {
        private nint _instance;
        public WorldOperator()
        {
            _instance = global::CsBindgen.UnsafeNativeMethods.WorldOperator_New();
        }
        public uint CreatePolyline2d(double[] points)
        {
            unsafe
            {
                fixed (double* pPoints = points)
                {
                    return global::CsBindgen.UnsafeNativeMethods.WorldOperator_CratePolyline2d(_instance, pPoints, (nuint) points.Length).id;
                }
            }
        }
        public uint CreatePanel(double thickness)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_CreatePanel(_instance, thickness).id;
        }
        public void SetPanelPosition(uint panelId, double x, double y, double z)
        {
            global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetPanelPosition(_instance, panelId, x, y, z);
        }
        public void SetPanelRotation(uint panelId, double x, double y, double z)
        {
            global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetPanelRotation(_instance, panelId, x, y, z);
        }
        public bool RegistPolylineToPanel(uint panelId, uint polylineId)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_RegistPolylineToPanel(_instance, panelId, polylineId);
        }
        public bool SetLineType_Outer(uint panelId, uint polylineId)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetLineType_Outer(_instance, panelId, polylineId);
        }
        public bool SetLineType_Hole(uint panelId, uint polylineId)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetLineType_Hole(_instance, panelId, polylineId);
        }
        public bool SetLineType_Pocket(uint panelId, uint polylineId, double depth)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetLineType_Pocket(_instance, panelId, polylineId, depth);
        }
        public bool SetLineType_Nobody(uint panelId, uint polylineId)
        {
            return global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetLineType_Nobody(_instance, panelId, polylineId);
        }
        public void CreatePanelMesh(uint panelId)
        {
            global::CsBindgen.UnsafeNativeMethods.WorldOperator_CreatePanelMesh(_instance, panelId);
        }
        public void SetThickness(uint panelId, double thickness)
        {
            global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetThickness(_instance, panelId, thickness);
        }
        public void SetVisibleForPolylinesInPanel(uint panelId, bool visible)
        {
            global::CsBindgen.UnsafeNativeMethods.WorldOperator_SetVisibleForPolylinesInPanel(_instance, panelId, visible);
        }
        public void Save(string path)
        {
            unsafe
            {
                fixed (char* pPath = path)
                {
                    global::CsBindgen.UnsafeNativeMethods.WorldOperator_Save(_instance, (ushort*) pPath, (nuint) path.Length);
                }
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (_instance != IntPtr.Zero)
            {
                global::CsBindgen.UnsafeNativeMethods.WorldOperator_Delete(_instance);
                _instance = IntPtr.Zero;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        ~WorldOperator()
        {
            Dispose(disposing: false);
        }
    }
}
