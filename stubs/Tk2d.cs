// Stand-in for the tk2d sprite library: a sprite keeps its name, colour and scale (nothing is
// drawn); an animator's played clip runs a fixed short time of game time, then stops.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    public string spriteName { get; private set; }

    public void SetSprite(string name)
    {
        spriteName = name;
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public const float ClipLength = 0.5f;

    private float stopTime = -1f;

    public bool Playing
    {
        get { return Time.time < stopTime; }
    }

    public void Play(string name)
    {
        stopTime = Time.time + ClipLength;
    }
}
