using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia.Example
{
    /// <summary>
    /// A volume type of the host's own, as a project derives one from ShapeVolume: it names its
    /// own manager, which keeps its own instance, lists and shader arrays.
    /// </summary>
    public class FogVolume : ShapeVolume
    {
        protected override Type SVManagerType => typeof(FogManager);
    }

    public class FogManager : ShapeVolumeManager
    {
        static ShapeVolumeManager s_Instance;
        static readonly List<ShapeVolume> s_RegisteredVolumes = new List<ShapeVolume>();
        public static List<ShapeVolume> visibleFogVolumes = new List<ShapeVolume>();

        protected override string VolumeTypeArrayName => "_FOG_Types";
        protected override string VolumeDataArrayName => "_FOG_Data";
        protected override string VolumeValueArrayName => "_FOG_Values";
        protected override string VolumeTransformArrayName => "_FOG_Transforms";

        protected override ShapeVolumeManager SVInstance
        {
            get { return s_Instance; }
            set { s_Instance = value; }
        }
        protected override List<ShapeVolume> RegisteredVolumes
        {
            get { return s_RegisteredVolumes; }
        }
        protected override List<ShapeVolume> VisibleVolumes
        {
            get { return visibleFogVolumes; }
            set { visibleFogVolumes = value; }
        }
    }
}
