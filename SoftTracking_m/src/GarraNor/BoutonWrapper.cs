/*
 * Managed holders for bouton results. An ActiveZoneWrapper keeps an id, volume and surface area. A
 * BoutonWrapper keeps an id, an integer volume, its active zones and its pixel points. Values are
 * exposed read-only, and the array properties hand out shallow copies. BoutonWrapper follows the
 * dispose pattern, and a single Dispose() drops the array references and suppresses finalization.
 */
using System;
using DravoNia.Vision.Regions;
using DravoNia.Vision.Regions.Common;
using System.Runtime.CompilerServices;
using SVImageProcessingCommon.Regions;
using System.Runtime.InteropServices;
using DravoNia.Perception.Common;
using DravoNia.Perception;

namespace GarraNor
{
    public partial class ActiveZoneWrapper
    {
        private int m_id;
        private float m_volume;
        private float m_surfaceArea;

        public int ID
        {
            get
            {
                int clone = m_id;
                return clone;
            }
        }

        public float Volume
        {
            get
            {
                float clone = m_volume;
                return clone;
            }
        }

        public float SurfaceArea
        {
            get
            {
                float clone = m_surfaceArea;
                return clone;
            }
        }
    }

    public partial class BoutonWrapper
    {
        protected bool isDisposed;
        private int m_id;
        private int volume;
        private ActiveZoneWrapper[] m_activeZones;
        private SVPoint3D4AlgNeuron[] m_pixels;

        /// <summary>
        /// Both arrays start null, and ActiveZones and Pixels clone them, so they need to be
        /// assigned before those getters are read.
        /// </summary>
        public BoutonWrapper()
        {
            m_activeZones = null;
            m_pixels = null;
            isDisposed = false;
        }

       

        /// <summary>
        /// isDisposed turns repeat calls into no-ops. GC.SuppressFinalize runs only when disposing
        /// is true, which is the case for Dispose().
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!isDisposed)
            {
                if (m_activeZones != null)
                {
                    m_activeZones = null;
                    m_activeZones = null;
                }

                if (m_pixels != null)
                {
                    m_pixels = null;
                    m_pixels = null;
                }

                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }

                isDisposed = true;
            }

        }

        public void Dispose()
        {
            Dispose(true);
        }

        public int ID
        {
            get
            {
                int clone = m_id;
                return clone;
            }
        }

        public ActiveZoneWrapper[] ActiveZones
        {
            get
            {
                // Array.Clone is shallow: callers get a new array holding the same
                // ActiveZoneWrapper objects, so replacing entries does not touch this bouton.
                ActiveZoneWrapper[] clone = (ActiveZoneWrapper[])m_activeZones.Clone();
                return clone;
            }
        }

        public SVPoint3D4AlgNeuron[] Pixels
        {
            get
            {
                SVPoint3D4AlgNeuron[] clone = (SVPoint3D4AlgNeuron[])m_pixels.Clone();
                return clone;
            }
        }

        public int Volume
        {
            get
            {
                int clone = volume;
                return clone;
            }
        }

        /// <summary>
        /// Only suppresses finalization; unlike Dispose, it leaves the arrays and isDisposed
        /// untouched.
        /// </summary>
        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }
}
