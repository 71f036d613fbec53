// Stand-in for the advertising service: no ad is shown, a request is only logged.
using UnityEngine;

public class AdSupport : MonoBehaviour
{
    public void TryLoadInterstitial()
    {
        Debug.Log("AdSupport: interstitial requested");
    }
}
