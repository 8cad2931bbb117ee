/*
 * Each frame eases the post-processing values stored in DiversityManager toward their target
 * intensities and drives the eyelid blink. The haunted volume weight updates even when the
 * fullscreen passes are not yet set. The material properties wait until all three passes exist.
 */
using UnityEngine;

namespace DiversityRemastered.Misc;

public class HUDManagerRevamp : MonoBehaviour
{
    private void Update()
    {
        DiversityManager.haunted.weight = Mathf.Lerp(DiversityManager.haunted.weight, DiversityManager.hauntedIntensity, 2f * Time.deltaTime);
        
        if (DiversityManager.fullscreenPass == null || DiversityManager.cameraFSPass == null || DiversityManager.eyeFSPass == null) return;
        
        DiversityManager.fullscreenPass.fullscreenPassMaterial.SetFloat("_intensity", DiversityManager.sinkingIntensity);
        // Reads the material's current value back each frame, so it approaches shakeIntensity
        // exponentially at a rate of deltaTime.
        DiversityManager.cameraFSPass.fullscreenPassMaterial.SetFloat("_magnetude", Mathf.Lerp(DiversityManager.cameraFSPass.fullscreenPassMaterial.GetFloat("_magnetude"), DiversityManager.shakeIntensity, Time.deltaTime));
        DiversityManager.cameraFSPass.fullscreenPassMaterial.SetFloat("_staticAmount", Mathf.Lerp(DiversityManager.cameraFSPass.fullscreenPassMaterial.GetFloat("_staticAmount"), DiversityManager.staticIntensity, Time.deltaTime * 2f));
        // Static intensity chases 2.5 times staticIntensity; with a target of 0.4 it settles at 1.
        DiversityManager.cameraFSPass.fullscreenPassMaterial.SetFloat("_staticIntensity", Mathf.Lerp(DiversityManager.cameraFSPass.fullscreenPassMaterial.GetFloat("_staticIntensity"), DiversityManager.staticIntensity * 2.5f, Time.deltaTime * 2f));
        if (DiversityManager.blinking)
        {
            // closedIntensity is taken before blinkingTime moves, so it lags by one frame; a Lerp
            // from 0 to 1 simply equals blinkingTime clamped.
            DiversityManager.closedIntensity = Mathf.Lerp(0f, 1f, DiversityManager.blinkingTime);
            
            // Closing runs at 14 per second, about 0.07 s from open to shut; opening below runs at
            // 6 per second, about 0.17 s.
            DiversityManager.blinkingTime += Time.deltaTime * 14f;

            if (DiversityManager.blinkingTime > 1f)
            {
                DiversityManager.blinkingTime = 1f;
            }
        }
        else
        {
            DiversityManager.closedIntensity = Mathf.Lerp(0f, 1f, DiversityManager.blinkingTime);

            DiversityManager.blinkingTime -= Time.deltaTime * 6f;

            if (DiversityManager.blinkingTime < 0f)
            {
                DiversityManager.blinkingTime = 0f;
            }
        }
        DiversityManager.eyeFSPass.fullscreenPassMaterial.SetFloat("_close", DiversityManager.closedIntensity);
    }
}
