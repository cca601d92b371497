/*
 * Runs four jobs from Main, each building script objects the way a scene or the editor would,
 * letting Host.Blend or a raised event stand in for a frame, then reading back what the scripts
 * left behind: light components, shader globals, material properties and recorded draws. Jobs
 * share nothing through fields; what passes between them lives in engine state, such as
 * GameObjects found by name, shader globals keyed by property name and the managers' static lists.
 * Job order matters: SkyJob looks up the GlobalEnvironmentLight object that
 * EnvironmentalLightingJobs reads back, and it takes the gradient that GradientJob parses.
 */
using System;
using System.Collections.Generic;
using Brivatia.HDRP;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Brivatia.Example
{
    /// <summary>
    /// Plays the engine's part for each of the scripts and prints what they produced.
    /// </summary>
    static class Program
    {
        static void Print(string label, object value)
        {
            Console.WriteLine($"{label}: {value}");
        }

        /// <summary>
        /// Applies setup to the fresh asset before returning it, so every field a job cares about
        /// is set before the asset reaches Host.Blend or another script.
        /// </summary>
        static T Create<T>(Action<T> setup) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            setup(asset);
            return asset;
        }

        /// <summary>
        /// The list is filled first and GenerateShadowCullingArray is called only after every pair
        /// is added. Each layerMask is a bit set of layer indices: ((1 &lt;&lt; 0) | (1 &lt;&lt;
        /// 3), 150f) is mask 9, meaning layers 0 and 3 at 150.
        /// </summary>
        static LayerShadowCullingComponent CullingAsset(params (int layerMask, float cullDistance)[] settings)
        {
            var asset = Create<LayerShadowCullingComponent>(a => a.lightLayerCullSettings = new List<LightLayerCullSetting>());
            foreach (var setting in settings)
                asset.lightLayerCullSettings.Add(new LightLayerCullSetting { _layerMask = setting.layerMask, _cullDistance = setting.cullDistance });
            asset.GenerateShadowCullingArray();
            return asset;
        }

        /// <summary>
        /// Its soft shadows, shadow resolution level 3 and 4 specular bands differ from the stub
        /// defaults (no shadows, level 0, one band), so when a printout shows these values, they
        /// came from this light.
        /// </summary>
        static Light ReferenceLight(Color colour, float intensity, Vector3 direction)
        {
            var lightObj = new GameObject("Reference Light");
            var light = lightObj.AddComponent<Light>();
            light.color = colour;
            light.intensity = intensity;
            light.transform.forward = direction;
            light.shadows = LightShadows.Soft;
            var hdLightData = lightObj.AddComponent<HDAdditionalLightData>();
            hdLightData.shadowResolution.level = 3;
            hdLightData.jsSpecularBands = 4;
            return light;
        }

        /// <summary>
        /// The number argument picks the global names, so "1" reads _GLOBAL_EnvironmentLightDir1
        /// and _GLOBAL_EnvironmentLightCol1.
        /// </summary>
        static void PrintLight(string name, string number)
        {
            var light = GameObject.Find(name).GetComponent<Light>();
            var hdLightData = light.GetComponent<HDAdditionalLightData>();
            Print($"{name} colour", light.color);
            Print($"{name} intensity", light.intensity);
            Print($"{name} direction", light.transform.forward);
            Print($"{name} shadows", light.shadows);
            Print($"{name} shadow resolution level", hdLightData.shadowResolution.level);
            Print($"{name} jsSpecularBands", hdLightData.jsSpecularBands);
            // Indexing layers 0, 3, 5 and 8 throws unless the array is set and holds at least nine
            // entries. These are the layers the culling assets name: 0 and 3 at 150, 3 and 8 at
            // 400, 5 at 1000 on night, and 3 at 80 for the second component.
            var cull = light.layerShadowCullDistances;
            Print($"{name} cull distances of layers 0, 3, 5, 8", $"{cull[0]}, {cull[3]}, {cull[5]}, {cull[8]}");
            Print($"_GLOBAL_EnvironmentLightDir{number}", Shader.GetGlobalVector($"_GLOBAL_EnvironmentLightDir{number}"));
            Print($"_GLOBAL_EnvironmentLightCol{number}", Shader.GetGlobalColor($"_GLOBAL_EnvironmentLightCol{number}"));
        }

        static void EnvironmentalLightingJobs()
        {
            Console.WriteLine("== Environmental Lighting");
            var defaults = Create<EnvironmentalLighting>(c => c.shadowCullingParameter.value = CullingAsset(((1 << 0) | (1 << 3), 150f), ((1 << 3) | (1 << 8), 400f)));
            var sunset = Create<EnvironmentalLighting>(c => { c.colour.value = new Color(1f, 0.5f, 0.2f); c.intensity.value = 2f; c.direction.value = new Vector3(1f, -0.5f, 0f); });
            var night = Create<EnvironmentalLighting>(c => { c.colour.value = new Color(0.2f, 0.3f, 1f); c.intensity.value = 0.2f; c.direction.value = new Vector3(0f, -1f, 1f); });
            // Set after Create so that night carries its own culling asset beside the defaults'
            // asset: mask 32, which is layer 5 only, at 1000.
            night.shadowCullingParameter.value = CullingAsset((1 << 5, 1000f));
            // Sunset at full weight comes before night at a quarter, so night's overrides are
            // applied last. The returned state is not kept, because what is printed next is read
            // from the scene's light and the shader globals.
            Host.Blend(defaults, (sunset, 1f), (night, 0.25f));
            PrintLight("GlobalEnvironmentLight", "1");

            Console.WriteLine("-- from a settings object");
            // The settings object's reference light has a colour, intensity and direction unlike
            // sunset's own, so the printout shows which of the two sources the light took its
            // values from.
            sunset.settings.value = new GameObject("Lighting Settings");
            sunset.settings.value.AddComponent<EnvironmentalLightingAsset>().referenceLight = ReferenceLight(new Color(0f, 1f, 0.5f), 3f, new Vector3(0f, -1f, -1f));
            Host.Blend(defaults, (sunset, 1f));
            Host.Blend(defaults, (sunset, 1f));
            PrintLight("GlobalEnvironmentLight", "1");

            Console.WriteLine("== Environmental Lighting 2");
            // The second component repeats the same steps with its own type, its own settings
            // asset and global names ending in 2, and its defaults cull layer 3 at 80.
            var defaults2 = Create<EnvironmentalLighting2>(c => c.shadowCullingParameter.value = CullingAsset((1 << 3, 80f)));
            var dusk = Create<EnvironmentalLighting2>(c => { c.colour.value = new Color(0.8f, 0.4f, 0.6f); c.intensity.value = 1.5f; c.direction.value = new Vector3(-1f, -1f, 0f); });
            var dawn = Create<EnvironmentalLighting2>(c => { c.colour.value = new Color(1f, 0.9f, 0.6f); c.intensity.value = 0.5f; c.direction.value = new Vector3(0f, -1f, -1f); });
            Host.Blend(defaults2, (dusk, 1f), (dawn, 0.5f));
            PrintLight("GlobalEnvironmentLight2", "2");

            Console.WriteLine("-- from a settings object");
            dusk.settings.value = new GameObject("Lighting Settings 2");
            dusk.settings.value.AddComponent<EnvironmentalLighting2Asset>().referenceLight = ReferenceLight(new Color(0.1f, 0.2f, 0.9f), 0.7f, new Vector3(1f, -1f, 1f));
            Host.Blend(defaults2, (dusk, 1f));
            Host.Blend(defaults2, (dusk, 1f));
            PrintLight("GlobalEnvironmentLight2", "2");
        }

        static void WindZoneJob()
        {
            Console.WriteLine("== Wind Zone");
            var defaults = ScriptableObject.CreateInstance<WindZone>();
            var gust = Create<WindZone>(c => { c.windSpeed.value = 0.7f; c.frequencyWeights.value = new Vector3(0.5f, 2f, 1f); c.windFrequency.value = 0.05f; c.windStrength.value = 3f; c.windDirection.value = new Vector3(1f, 0f, 0f); });
            // Only these two parameters are marked overridden here; the others keep whatever
            // override state setting their values leaves them with.
            gust.windStrength.overrideState = true;
            gust.frequencyWeights.overrideState = true;
            Host.Blend(defaults, (gust, 0.5f));
            Print("WindFrequencyProperties", Shader.GetGlobalVector("WindFrequencyProperties"));
            Print("WindProperties", Shader.GetGlobalVector("WindProperties"));
            Print("WindDirection", Shader.GetGlobalVector("WindDirection"));
        }

        static GradientCoefficients GradientJob()
        {
            Console.WriteLine("== Gradient Coefficients");
            var gradient = ScriptableObject.CreateInstance<GradientCoefficients>();
            // The text is placed in GUIUtility.systemCopyBuffer first, because
            // TryParseConfigFromClipboard takes no argument to parse.
            GUIUtility.systemCopyBuffer = "[0.5 0.5 0.5] [0.5 0.5 0.5] [1.0 1.0 0.5] [0.8 0.9 0.3]";
            gradient.TryParseConfigFromClipboard();
            Print("CoeffRed", gradient.CoeffRed);
            // Sampling at 0, 0.5 and 1 shows both ends and the middle of the parsed gradient.
            Print("Evaluate(0)", gradient.Evaluate(0f));
            Print("Evaluate(0.5)", gradient.Evaluate(0.5f));
            Print("Evaluate(1)", gradient.Evaluate(1f));
            return gradient;
        }

        static void SkyJob(GradientCoefficients gradient)
        {
            Console.WriteLine("== Stylised Sky Prototype");
            // The defaults hold an empty GradientCoefficients, so primaryGradient has an object on
            // both sides of the blend. Besides setting their values, the volume marks the gradient
            // and falloffPosterizeSteps as overridden explicitly.
            var defaults = Create<StylisedSkyPrototype>(c => c.primaryGradient.value = ScriptableObject.CreateInstance<GradientCoefficients>());
            var volume = Create<StylisedSkyPrototype>(c => { c.primaryGradient.value = gradient; c.primaryGradient.overrideState = true; c.falloffPosterizeSteps.value = 4; c.falloffPosterizeSteps.overrideState = true; });
            var sky = Host.Blend(defaults, (volume, 0.5f));
            Print("blended primary gradient CoeffRed", sky.primaryGradient.value.CoeffRed);
            // The hash is printed before and after horizonOffset changes, which shows whether that
            // parameter takes part in it.
            Print("hash", sky.GetHashCode());
            sky.horizonOffset.value = 0.6f;
            Print("hash after horizonOffset = 0.6", sky.GetHashCode());

            // The renderer's type comes from the blended sky's GetSkyRendererType, and Build runs
            // before any RenderSky call.
            var renderer = Host.CreateSkyRenderer(sky);
            Print("renderer", renderer.GetType().Name);
            renderer.Build();
            // The view matrix is a 30 degree turn about y. sunLight needs the
            // GlobalEnvironmentLight object that the lighting job left in the scene. The draws
            // read below are indexed by render call: 0 after this camera render and 1 after the
            // cubemap one.
            var builtinParams = new BuiltinSkyParameters
            {
                skySettings = sky,
                debugSettings = new DebugDisplaySettings(),
                pixelCoordToViewDirMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 30f, 0f), Vector3.one),
                sunLight = GameObject.Find("GlobalEnvironmentLight").GetComponent<Light>(),
                commandBuffer = new CommandBuffer()
            };
            renderer.RenderSky(builtinParams, false, true);
            var (material, properties, pass) = builtinParams.commandBuffer.draws[0];
            Print("shader", material.shader.name);
            Print("_Dither1", material.GetFloat("_Dither1"));
            Print("_HorizonColour", material.GetColor("_HorizonColour"));
            Print("_HorizonOffset", material.GetFloat("_HorizonOffset"));
            Print("_FalloffPosterizeStepsRecp", material.GetFloat("_FalloffPosterizeStepsRecp"));
            Print("_PrimaryGradient", material.GetMatrix("_PrimaryGradient"));
            Print("_GradientColour", material.GetTexture("_GradientColour").name);
            Print("_SkyIntensity", material.GetFloat("_SkyIntensity"));
            Print("camera: _SunlightDirection (from the sun light)", properties.GetVector("_SunlightDirection"));
            Print("camera: pass", pass);

            // automaticSunAngle is turned off between the two renders, so the two printed
            // _SunlightDirection values show what that setting changes.
            sky.automaticSunAngle.value = false;
            renderer.RenderSky(builtinParams, true, true);
            (material, properties, pass) = builtinParams.commandBuffer.draws[1];
            Print("cubemap: _SunlightDirection (elevate 30, rotate 90)", properties.GetVector("_SunlightDirection"));
            Print("cubemap: pass", pass);

            // By this point material is the one from the second draw; comparing it with null after
            // Cleanup shows whether Cleanup destroyed it.
            renderer.Cleanup();
            Print("material destroyed", material == null);
        }

        /// <summary>
        /// The position is set before the component is added, and Start is sent only after setup,
        /// so the volume's Start sees its final position and settings.
        /// </summary>
        static T AddShapeVolume<T>(string name, Vector3 position, Action<T> setup) where T : ShapeVolume
        {
            var volumeObj = new GameObject(name);
            volumeObj.transform.position = position;
            var volume = volumeObj.AddComponent<T>();
            setup(volume);
            volumeObj.SendMessage("Start");
            return volume;
        }

        /// <summary>
        /// arrays is a prefix joined to _Types, _Data, _Values and _Transforms, the same suffixes
        /// FogManager's names use, so "_FOG" reads _FOG_Types and so on. Slot i is paired with
        /// visibleVolumes[i]. The first unused slot, at index Count, is printed too, so each array
        /// must be longer than the visible list or the last line throws.
        /// </summary>
        static void PrintShapeVolumes(string arrays, List<ShapeVolume> visibleVolumes)
        {
            var types = Shader.GetGlobalFloatArray($"{arrays}_Types");
            var data = Shader.GetGlobalVectorArray($"{arrays}_Data");
            var values = Shader.GetGlobalVectorArray($"{arrays}_Values");
            var transforms = Shader.GetGlobalMatrixArray($"{arrays}_Transforms");
            int inUse = visibleVolumes.Count;
            for (int i = 0; i < inUse; i++)
                Console.WriteLine($"slot {i}: {visibleVolumes[i].gameObject.name}, type {types[i]}, data {data[i]}, value {values[i]}, world to local {transforms[i]}");
            Console.WriteLine($"slot {inUse}: empty, type {types[inUse]}, radius {data[inUse].x}, value {values[inUse]}");
        }

        static void ShapeVolumesJob()
        {
            Console.WriteLine("== Shape Volumes");
            // Set before any manager or volume exists, because in this stub nothing but the host
            // sets it.
            Application.isPlaying = true;
            new GameObject("Shape Volume Manager").AddComponent<ShapeVolumeManager>();
            // FogManager keeps its own static instance and lists, so adding it leaves the base
            // manager's instance and visibleVolumes separate from its own.
            new GameObject("Fog Manager").AddComponent<FogManager>();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            // Sphere has sortingOrder 1 and Subtractive Sphere has -1; the others keep the
            // default. Behind Camera sits at z = -10, on the other side of the origin from the
            // rest. Fog Box is a FogVolume, so it belongs to FogManager.
            var sphere = AddShapeVolume<ShapeVolume>("Sphere", new Vector3(0f, 0f, 10f), v => { v.radius = 2f; v.value = new Color(1f, 0f, 0f); v.sortingOrder = 1; });
            AddShapeVolume<ShapeVolume>("Rounded Box", new Vector3(3f, 0f, 15f), v => { v.shape = ShapeVolume.Shape.Box; v.rounded = true; v.boxSize = new Vector3(2f, 1f, 3f); v.transform.rotation = Quaternion.Euler(0f, 45f, 0f); });
            AddShapeVolume<ShapeVolume>("Subtractive Sphere", new Vector3(-2f, 0f, 8f), v => { v.subtractive = true; v.hardness = 0.5f; v.sortingOrder = -1; });
            AddShapeVolume<ShapeVolume>("Behind Camera", new Vector3(0f, 0f, -10f), v => v.radius = 1f);
            AddShapeVolume<FogVolume>("Fog Box", new Vector3(0f, 2f, 12f), v => { v.shape = ShapeVolume.Shape.Box; v.boxSize = new Vector3(4f, 1f, 4f); v.value = new Color(0.5f, 0.5f, 0.6f, 0.3f); });
            // The global arrays are read only after a camera render has begun for this camera.
            RenderPipelineManager.BeginCameraRendering(new ScriptableRenderContext(), camera);
            PrintShapeVolumes("_GLOBAL_SV", ShapeVolumeManager.visibleVolumes);

            Console.WriteLine("-- Sphere disabled");
            // No camera render is raised again before printing, so the second listing shows what
            // disabling alone changes.
            sphere.enabled = false;
            PrintShapeVolumes("_GLOBAL_SV", ShapeVolumeManager.visibleVolumes);

            Console.WriteLine("-- the derived Fog Manager's _FOG arrays");
            // Fog Box, the only FogVolume, is listed from FogManager's own list and its _FOG
            // arrays.
            PrintShapeVolumes("_FOG", FogManager.visibleFogVolumes);
        }

        /// <summary>
        /// GradientJob runs before SkyJob, which takes its gradient, and SkyJob runs after
        /// EnvironmentalLightingJobs, whose GlobalEnvironmentLight it uses as sunLight.
        /// </summary>
        static void Main()
        {
            EnvironmentalLightingJobs();
            WindZoneJob();
            SkyJob(GradientJob());
            ShapeVolumesJob();
        }
    }
}
