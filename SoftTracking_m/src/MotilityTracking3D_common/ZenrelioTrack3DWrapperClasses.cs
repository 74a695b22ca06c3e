/*
 * Thin managed views onto native 3D tracking structures. Each wrapper keeps a raw pointer to its
 * native object and reads or writes values at fixed offsets, returning -1 or false when the
 * pointer is null. The trajectory wrapper also holds an array of cell wrappers indexed by absolute
 * frame number, filled only between StartFrame and EndFrame. SuppressAndFinalize on each class
 * only stops the finalizer.
 */
using System;
using DravoNia.Modeling;
using System.Runtime.InteropServices;
using DravoNia.Utility;
using System.Runtime.CompilerServices;

namespace MotilityTracking3D_common
{
    /// <summary>
    /// Wrapper class for Mt3d_TrackingParameters objects in C++.
    /// </summary>
    [Serializable]
    [ModelAttribute(Name = "MotilityTracking3D_ParamsWrapper")]
    public partial class MotilityTracking3D_ParamsWrapper {
        /// <summary>
        /// Native parameter block; it may be null, in which case Enabled reads false and ignores
        /// writes.
        /// </summary>
        protected unsafe Mt3d_TrackingParameters* @params;

        public unsafe IntPtr WrappedData {
            get {
                unsafe {
                    // A null native pointer gives IntPtr.Zero.
                    IntPtr res = new IntPtr(@params);
                    return res;
                }
            }
        }

        public unsafe bool Enabled {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // Reads the first byte of the native block as the enabled flag, and any non-zero
                // byte counts as true.
                return @params != null && *(byte*)@params != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                // Writes only the first byte, and with no native block the assignment is silently
                // dropped.
                if(@params != null) {
                    *(bool*)@params = value;
                }
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }

    [Serializable]
    [ModelAttribute(Name = "MotilityTracking3D_CellWrapper")]
    public class MotilityTracking3D_CellWrapper
    {
        protected unsafe Cell3D* cellPtr;

        public MotilityTracking3D_CellWrapper()
        {
            unsafe
            {
                cellPtr = null;
            }
        }

       

        /*
         * MotilityTracking_Cell attributes:
         */
        public unsafe IntPtr Native
        {
            set
            {
                unsafe{
                    // IntPtr.Zero maps to a null pointer, so Frame reports -1 instead of reading
                    // address zero.
                    if (value == IntPtr.Zero)
                    {
                        this.cellPtr = null;
                    }
                    else
                    {
                        this.cellPtr = (Cell3D*)(value.ToPointer());
                    }
                }
            }
        }
        public unsafe Int32 Frame
        {
            get
            {
                unsafe
                {
                    // The frame is the first int of the native cell.
                    return cellPtr == null ? -1 : *(int*)cellPtr;
                }
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }

    [Serializable]
    public partial class MotilityTracking3D_CellTrajectoryWrapper : ModelBase {
        protected unsafe CellTrajectory3D* trajectoryPtr;

        protected MotilityTracking3D_CellWrapper[] cellPtrs;
        public MotilityTracking3D_CellTrajectoryWrapper() {
            unsafe {
                this.trajectoryPtr = null;
            }
        }

        public unsafe Int32 State {
            get {
                unsafe {
                    // State is the first int of the native trajectory, or -1 when none is
                    // attached.
                    return this.trajectoryPtr == null ? -1 : *(int*)this.trajectoryPtr;
                }
            }
        }

        /// <summary>
        /// index is an absolute frame number, not an offset. For StartFrame 3 and EndFrame 5, only
        /// indexes 3 to 5 return a wrapper and all others give null.
        /// </summary>
        public MotilityTracking3D_CellWrapper this[Int32 index] {
            get {
                unsafe {
                    if(cellPtrs == null || index < this.StartFrame || index > this.EndFrame) {
                        return null;
                    }
                    return cellPtrs[index];
                }
            }
        }

        public unsafe IntPtr NativeDataPtr {
            get {
                unsafe {
                    IntPtr res = new IntPtr(trajectoryPtr);
                    return res;
                }
            }
        }
        /// <summary>
        /// size must be larger than EndFrame for every frame in range to get a slot. For example,
        /// StartFrame 2, EndFrame 4 and size 6 create wrappers at 2, 3 and 4 and leave 0, 1 and 5
        /// null. With a smaller size the loop just stops early.
        /// </summary>
        public virtual void allocate(Int32 size)
        {
            cellPtrs = new MotilityTracking3D_CellWrapper[size];
            for(Int32 i = 0; i < size; ++i) {
                if (i >= StartFrame && i <= EndFrame) {
                    cellPtrs[i] = new MotilityTracking3D_CellWrapper();
                } else {
                    cellPtrs[i] = null;
                }
            }
        }
        /// <summary>
        /// Suppresses the finalizer of each non-null cell wrapper and then drops the array, so the
        /// indexer returns null until allocate runs again.
        /// </summary>
        protected virtual void deallocate()
        {
            if (cellPtrs != null)
            {
                for (Int32 i = 0; i < cellPtrs.Length; ++i)
                {
                    if (cellPtrs[i] != null)
                    {
                        MotilityTracking3D_CellWrapper cell = cellPtrs[i];
                        if (cell != null)
                        {
                            cell.SuppressAndFinalize();
                        }
                    }
                }
                cellPtrs = null;
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Wrapper class for ContactPoint3D objects in C++.
    /// </summary>
    [Serializable]
    [ModelAttribute(Name = "MotilityTracking3D_ContactPointWrapper")]
    public class MotilityTracking3D_ContactPointWrapper
    {
        protected unsafe ContactPoint3D* contactPointPtr;

        public MotilityTracking3D_ContactPointWrapper()
        {
            unsafe
            {
                contactPointPtr = null;
            }
        }

        

        /*
         * ContactPoint3D attributes:
         */
        public unsafe IntPtr Native
        {
            set
            {
                unsafe
                {
                    // As with the cell wrapper, zero becomes a null pointer so that X reports -1.
                    if (value == IntPtr.Zero)
                    {
                        this.contactPointPtr = null;
                    }
                    else
                    {
                        this.contactPointPtr = (ContactPoint3D*)(value.ToPointer());
                    }
                }
            }
        }
        public unsafe Int32 X
        {
            get
            {
                unsafe
                {
                    // X is the first int of the native contact point.
                    return contactPointPtr == null ? -1 : *(int*)contactPointPtr;
                }
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }

   
}
