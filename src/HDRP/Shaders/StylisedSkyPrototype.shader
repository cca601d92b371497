// A blank placeholder for the Stylised Sky Prototype shader: pass 0 draws into the sky cubemap,
// pass 1 to the camera.
Shader "Hidden/Brivatia/StylisedSkyPrototype"
{
    SubShader
    {
        Pass
        {
            Name "Cubemap"
        }

        Pass
        {
            Name "Camera"
        }
    }
    Fallback Off
}
